using System;
using System.Collections.Generic;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>
    /// Keeps its settings in the Properties bag; a missing key reads back as the type's default.
    /// </summary>
    public class OutlookCalendarTimeline : Timeline
    {
        public List<OutlookCalendar> OutlookCalendars
        {
            get => GetPropertyValueOrDefault<List<OutlookCalendar>>("OutlookCalendars");
            set => Properties["OutlookCalendars"] = value;
        }

        public bool UseCategories
        {
            get => GetPropertyValueOrDefault<bool>("UseCategories");
            set => Properties["UseCategories"] = value;
        }

        public OutlookCalendarTimeline(
            TimelineType timelineType,
            string typeName,
            string genericTypeName,
            Func<Timeline, string> getDefaultDisplayName)
            : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }
    }
}
