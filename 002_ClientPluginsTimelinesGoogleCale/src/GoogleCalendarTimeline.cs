/*
 * Adds two settings to a timeline, an integer group color and an array of calendar entries to
 * show, and stores both in the base timeline's property bag under fixed string keys, so they live
 * with the timeline's other properties.
 */
using System;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarTimeline : Timeline
    {
        public int GroupColor
        {
            get
            {
                return GetPropertyValueOrDefault<int>("GoogleCalendar.GroupColor");
            }
            set
            {
                // The setter writes under the same key the getter reads; changing one key string
                // without the other would leave the stored value unreadable.
                Properties["GoogleCalendar.GroupColor"] = value;
            }
        }

        public string[] CalendarsToShow
        {
            get
            {
                return GetPropertyValueOrDefault<string[]>("GoogleCalendar.CalendarsToShow");
            }
            set
            {
                Properties["GoogleCalendar.CalendarsToShow"] = value;
            }
        }

        /// <summary>
        /// Passes every argument unchanged to the base constructor and sets no state of its own.
        /// </summary>
        public GoogleCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
            : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }
    }
}
