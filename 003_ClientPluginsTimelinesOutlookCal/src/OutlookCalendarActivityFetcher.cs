/*
 * Enumerates an Outlook calendar timeline's events as activities, one day at a time from the
 * newest day back to the oldest. For each day it asks OutlookCalendarImporter for the events
 * between that day's start and the next day's start. Groups and activities for those events come
 * from the entity factory. Events are yielded lazily, so a day is only imported when the consumer
 * reaches it.
 */
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Common;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly GlobalAppSettings globalAppSettings;

        public OutlookCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory,
            GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.globalAppSettings = globalAppSettings;
        }

        public IEnumerable<Activity> Enumerate(
            Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData)
        {
            // The day start shift is read once per enumeration, so every day in the range uses the
            // same shift.
            var dayStartShift = globalAppSettings.GetSnapshot().GetDayStartShift();
            
            // Walks backwards: with startDate 10 and endDate 12, days 12, 11 and 10 are imported
            // in that order, giving newest-first output overall.
            for (var date = endDate; date >= startDate; date--)
            {
                // If startDate is greater than endDate the loop never runs, so this cast is never
                // reached and nothing is yielded.
                var outlookCalendarTimeline = (OutlookCalendarTimeline)timeline;
                // Each day's window runs from that day's shifted start up to the next day's
                // shifted start, and events within it are ordered by EndTime descending.
                foreach (var @event in OutlookCalendarImporter.GetEvents(
                             outlookCalendarTimeline.OutlookCalendars,
                             outlookCalendarTimeline.UseCategories, () => timelineEntityFactory.Create<Group>(outlookCalendarTimeline),
                             () => timelineEntityFactory.Create<Activity>(outlookCalendarTimeline),
                             date.AsStartDateTime(dayStartShift), (date + 1).AsStartDateTime(dayStartShift), dayStartShift).OrderByDescending(a => a.EndTime))
                {
                    yield return @event;
                }
            }
        }
    }
}
