/*
 * Turns calendars returned by GoogleCalendarService into plugin activities for a time range.
 * GetEvents waits synchronously on the service task. It creates one Group per calendar and one
 * Activity per kept event through the caller's factories, then flattens everything into one array.
 */
using System;
using System.Linq;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;

namespace ClientPlugins.Timelines.GoogleCalendar;

public class GoogleCalendarImporter
{
    private readonly GoogleCalendarService googleCalendarService;

    public GoogleCalendarImporter(GoogleCalendarService googleCalendarService)
    {
        this.googleCalendarService = googleCalendarService;
    }

    public Activity[] GetEvents(string timelineKey, Func<Group> createGroup, Func<Activity> createActivity, string[] calendarIds, DateTime from, DateTime to)
    {
        // Reading Result blocks the calling thread until the fetch finishes, and a faulted task
        // surfaces here as an exception that reaches the caller.
        return googleCalendarService.GetCalendarEvents(timelineKey, from, to, calendarIds)
            .Result.SelectMany(calendarGroup =>
            {
                // One group is created per calendar even if none of its events pass the filter,
                // and all of that calendar's activities share it.
                var group = createGroup();
                group.SourceId = calendarGroup.Id;
                group.DisplayName = calendarGroup.Title;
                group.Color = calendarGroup.Color;
                group.DisplayKey = group.DisplayName;
                // All-day events are dropped, and every event that overlaps the requested range is
                // kept, so an event crossing either boundary shows clamped below.
                return calendarGroup.CalendarEvents
                    .Where(a => !a.IsAllDay && a.StartTime.FromUnshiftedDateTime() < to && a.EndTime.FromUnshiftedDateTime() > from)
                    .Select(a =>
                    {
                        var activity = createActivity();
                        activity.SourceId = a.Id;
                        // A summary "Standup" with location "Room 4" becomes "Standup (Room 4)"; a
                        // null or empty location leaves just the summary.
                        activity.DisplayName = $"{a.Summary}{(string.IsNullOrEmpty(a.Location) ? "" : $" ({a.Location})")}";
                        activity.Group = group;
                        activity.AdditionalData = a.Description;
                        if (a.IsAllDay)
                        {
                            activity.StartTime = from;
                            activity.EndTime = to;
                        }
                        else
                        {
                            // Times are clamped to the requested range: with from at 09:00 and to
                            // at 17:00, an event from 08:00 to 10:00 becomes 09:00 to 10:00.
                            activity.StartTime = from > a.StartTime ? from : a.StartTime;
                            activity.EndTime = to < a.EndTime ? to : a.EndTime;
                        }

                        activity.IsActive = true;
                        return activity;
                    });
            }).ToArray();
    }
}
