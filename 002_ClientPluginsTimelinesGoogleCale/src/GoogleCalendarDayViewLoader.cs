/*
 * Loads Google Calendar events for day-view timelines away from the calling thread. BeginLoad
 * hands the work to ThreadHelper, fetches each timeline's events through GoogleCalendarImporter,
 * and reports each timeline separately through the callback, so onLoadComplete runs once per
 * timeline rather than once per batch. The timestamp values in the dictionary are not read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.GoogleCalendar;

public class GoogleCalendarDayViewLoader : IDayViewLoader
{
    private readonly ITimelineEntityFactory timelineEntityFactory;
    private readonly GoogleCalendarImporter googleCalendarImporter;

    public GoogleCalendarDayViewLoader(
        ITimelineEntityFactory timelineEntityFactory,
        GoogleCalendarImporter googleCalendarImporter)
    {
        this.timelineEntityFactory = timelineEntityFactory;
        this.googleCalendarImporter = googleCalendarImporter;
    }

    public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime,
        Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
    {
        ThreadHelper.QueueUserWorkItem(() =>
        {
            try
            {
                // A failure for one timeline is reported for that timeline only, and the loop
                // moves on to the next. The failure can be an import error or a timeline that is
                // not a GoogleCalendarTimeline failing the cast.
                foreach (var timeline in timelinesWithTimestamps.Keys)
                {
                    try
                    {
                        // Each success is a single-entry dictionary holding the imported
                        // activities, an empty folder array and null as the third argument, passed
                        // with a null exception.
                        onLoadComplete(new[]
                            {
                                timeline,
                            }.ToDictionary(a => a, a =>
                                new DayViewLoadResult(
                                    googleCalendarImporter.GetEvents(
                                        ((GoogleCalendarTimeline) a).TimelineKey,
                                        () => timelineEntityFactory.Create<Group>(timeline),
                                        () => timelineEntityFactory.Create<Activity>(timeline),
                                        ((GoogleCalendarTimeline) timeline).CalendarsToShow,
                                        fromLocalTime,
                                        toLocalTime),
                                    new Folder[0],
                                    null)),
                            null);
                    }
                    catch (Exception e)
                    {
                        // The failed timeline is reported with a null result and the exception
                        // that was caught.
                        onLoadComplete(new[]
                            {
                                timeline,
                            }.ToDictionary(a => a, a => (DayViewLoadResult) null),
                            e);
                    }
                }
            }
            catch (Exception e)
            {
                // Covers failures outside the per-timeline handling: every timeline gets a null
                // result with the same exception.
                onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(a => a, a => (DayViewLoadResult) null), e);
            }
        });
    }
}
