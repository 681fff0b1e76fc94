using System;
using System.Collections.Generic;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>
    /// One calendar item as the calendar service returns it in JSON.
    /// </summary>
    public class Office365CalendarItem
    {
        public string id { get; set; }
        public string subject { get; set; }
        public bool isAllDay { get; set; }
        public DateTimeTimeZone start { get; set; }
        public DateTimeTimeZone end { get; set; }
        public Location location { get; set; }
        public List<string> categories { get; set; }

        public class DateTimeTimeZone
        {
            public DateTime dateTime { get; set; }
            public string timeZone { get; set; }
        }

        public class Location
        {
            public string displayName { get; set; }
        }
    }

    /// <summary>
    /// A calendar item as the day view and the fetcher read it.
    /// </summary>
    public class Office365Appointment
    {
        public string Subject { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
    }
}
