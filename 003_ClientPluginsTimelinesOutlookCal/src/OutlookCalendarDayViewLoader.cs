/*
 * Loads calendar events for the day view on a worker thread and reports each timeline through its
 * own callback. For each timeline key it imports events between the given local times and wraps
 * them in a DayViewLoadResult with no folders. It then invokes onLoadComplete with a one-entry
 * dictionary. A failure for one timeline is logged and reported as a null result with the
 * exception, and the loop moves on to the remaining timelines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly GlobalAppSettings globalAppSettings;

        public OutlookCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory,
            GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.globalAppSettings = globalAppSettings;
        }

        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime,
            DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            // The work is queued, so BeginLoad returns before any import starts and onLoadComplete
            // runs on the worker thread.
            ThreadHelper.QueueUserWorkItem(() =>
            {
                try
                {
                    foreach (var timeline in timelinesWithTimestamps.Keys)
                    {
                        // The per-timeline try means a timeline that fails to import, or is not an
                        // OutlookCalendarTimeline, does not stop the others.
                        try
                        {
                            var outlookCalendarTimeline = (OutlookCalendarTimeline)timeline;
                            // ToDictionary evaluates the value selector before the callback, so a
                            // caller passing two timelines gets two separate callbacks. Each
                            // timeline also reads the day start shift anew.
                            onLoadComplete(new[] { timeline }.ToDictionary(t => t,
                                _ => new DayViewLoadResult(OutlookCalendarImporter.GetEvents(
                                    outlookCalendarTimeline.OutlookCalendars,
                                    outlookCalendarTimeline.UseCategories, () => timelineEntityFactory.Create<Group>(outlookCalendarTimeline),
                                    () => timelineEntityFactory.Create<Activity>(outlookCalendarTimeline),
                                    fromLocalTime, toLocalTime, globalAppSettings.GetSnapshot().GetDayStartShift()),
                                    new Folder[0], null)), null);
                        }
                        catch (Exception e)
                        {
                            ApplicationLog.WriteError(e);
                            onLoadComplete(new[] { timeline }.ToDictionary(t => t,
                                _ => (DayViewLoadResult)null), e);
                        }
                    }
                }
                catch (Exception e)
                {
                    // This catch reports a null result for every key, including timelines already
                    // delivered by an earlier callback.
                    ApplicationLog.WriteError(e);
                    onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(t => t,
                        _ => (DayViewLoadResult)null), e);
                }
            });
        }
    }
}
