/*
 * Converts a Google Calendar API event into a flat CalendarEvent by copying its text fields and
 * resolving start and end times. Each time comes from either a timed DateTime value or a date-only
 * string, and a date-only start marks the event as all-day.
 */
using System;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;

namespace ClientPlugins.Timelines.GoogleCalendar;

public class CalendarEvent
{
    public string Id { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    public string Summary { get; set; }
    public string Description { get; set; }
    public string Location { get; set; }
    public bool IsAllDay { get; set; }

    public static CalendarEvent FromGoogleEvent(Google.Apis.Calendar.v3.Data.Event googleEvent)
    {
        var calendarEvent = new CalendarEvent
        {
            Id = googleEvent.Id,
            Summary = googleEvent.Summary,
            Description = googleEvent.Description,
            Location = googleEvent.Location
        };

        // Parse start time
        if (googleEvent.Start.DateTime != null)
        {
            calendarEvent.StartTime = googleEvent.Start.DateTime.Value;
        }
        else
        {
            // A date-only string parses with the invariant culture to midnight of that day;
            // ParseExact throws if Start.Date is null or not in this exact format.
            calendarEvent.StartTime = DateTime.ParseExact(googleEvent.Start.Date, "yyyy-MM-dd",
                System.Globalization.CultureInfo.InvariantCulture);
            // Only the start decides IsAllDay, and the end's form is never checked.
            calendarEvent.IsAllDay = true;
        }

        // Parse end time
        if (googleEvent.End.DateTime != null)
        {
            calendarEvent.EndTime = googleEvent.End.DateTime.Value;
        }
        else
        {
            // The end date is used as parsed, at midnight, with no further adjustment.
            calendarEvent.EndTime = DateTime.ParseExact(googleEvent.End.Date, "yyyy-MM-dd",
                System.Globalization.CultureInfo.InvariantCulture);
        }

        return calendarEvent;
    }
}
