/*
 * Lists calendar activities for a timeline, newest first, by asking a Google Calendar importer for
 * one day's events at a time. Each day's window runs from that day's start to the next day's
 * start, both moved by the user's day-start shift. The importer builds groups and activities
 * through factory delegates bound to the requested timeline. Results are yielded lazily, so the
 * importer is only called for a day when enumeration reaches it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarActivityFetcher : IActivityFetcher
    {
        public GoogleCalendarActivityFetcher(
            ITimelineEntityFactory timelineEntityFactory,
            GoogleCalendarImporter googleCalendarImporter,
            GlobalAppSettings globalAppSettings)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _googleCalendarImporter = googleCalendarImporter;
            _globalAppSettings = globalAppSettings;
        }

        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData)
        {
            // The cast throws if the timeline is not a GoogleCalendarTimeline.
            var googleCalendarTimeline = (GoogleCalendarTimeline)timeline;
            // The shift is read once, so every day in this enumeration uses the same boundary.
            DayStartShift dayStartShift = _globalAppSettings.GetSnapshot().GetDayStartShift();

            // The range is inclusive and walks backwards; for endDate 5 and startDate 3 it visits
            // days 5, 4, then 3, and it yields nothing when startDate is greater than endDate.
            for (var day = endDate; day >= startDate; day--)
            {
                var activities = _googleCalendarImporter
                    .GetEvents(
                        googleCalendarTimeline.TimelineKey,
                        () => _timelineEntityFactory.Create<Group>(timeline),
                        () => _timelineEntityFactory.Create<Activity>(timeline),
                        googleCalendarTimeline.CalendarsToShow,
                        day.AsStartDateTime((TimeSpan)dayStartShift),
                        (day + 1).AsStartDateTime((TimeSpan)dayStartShift))
                    .OrderByDescending(a => a.EndTime);

                foreach (var activity in activities)
                    yield return activity;
            }
        }

        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly GoogleCalendarImporter _googleCalendarImporter;
        private readonly GlobalAppSettings _globalAppSettings;
    }
}
