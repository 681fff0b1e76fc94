// Stand-in for the Google.Apis.Calendar.v3 package (not served here): the calendar service and the
// data classes the plug-in uses, over one in-memory account (calendars, colours, events) that a
// caller fills. Sign-in is not part of it: the caller's credential is kept and not used.
using System.Globalization;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;

namespace Google.Apis.Calendar.v3
{
    public class CalendarService
    {
        public CalendarService(BaseClientService.Initializer initializer)
        {
            Initializer = initializer;
            Colors = new ColorsResource();
            CalendarList = new CalendarListResource();
            Events = new EventsResource();
        }

        /// <summary>The account every service reads.</summary>
        public static Account Account { get; } = new();

        public BaseClientService.Initializer Initializer { get; }
        public ColorsResource Colors { get; }
        public CalendarListResource CalendarList { get; }
        public EventsResource Events { get; }

        public static class Scope
        {
            public const string CalendarReadonly = "https://www.googleapis.com/auth/calendar.readonly";
        }

        public class ColorsResource
        {
            public Request<Data.Colors> Get() => new(() => new Data.Colors { Calendar = new Dictionary<string, ColorDefinition>(Account.Colors) });
        }

        public class CalendarListResource
        {
            public Request<Data.CalendarList> List() => new(() => new Data.CalendarList { Items = Account.Calendars.ToList() });
        }

        public class EventsResource
        {
            public ListRequest List(string calendarId) => new(calendarId);

            /// <summary>Lists the calendar's events that overlap TimeMin–TimeMax, PageSize a page from
            /// PageToken (the index of the first event of the page).</summary>
            public class ListRequest(string calendarId) : Request<Data.Events>(null)
            {
                public const int PageSize = 250;

                public DateTime? TimeMin { get; set; }
                public DateTime? TimeMax { get; set; }
                public bool? SingleEvents { get; set; }
                public string PageToken { get; set; }

                protected override Data.Events Execute()
                {
                    var events = (Account.Events.TryGetValue(calendarId, out var all) ? all : [])
                        .Where(e => (TimeMax == null || Start(e) < TimeMax) && (TimeMin == null || End(e) > TimeMin))
                        .ToList();
                    var first = PageToken == null ? 0 : int.Parse(PageToken);
                    return new()
                    {
                        Items = events.Skip(first).Take(PageSize).ToList(),
                        NextPageToken = events.Count > first + PageSize ? (first + PageSize).ToString() : null,
                    };
                }

                private static DateTime Start(Event e) => e.Start.DateTime ?? ParseDate(e.Start.Date);

                private static DateTime End(Event e) => e.End.DateTime ?? ParseDate(e.End.Date);

                private static DateTime ParseDate(string date) => DateTime.ParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            }
        }

        public class Request<T>(Func<T> execute)
        {
            protected virtual T Execute() => execute();

            public Task<T> ExecuteAsync() => Task.Run(Execute);
        }
    }

    /// <summary>The in-memory account: colour definitions by id, calendars, events by calendar id.</summary>
    public class Account
    {
        public Dictionary<string, ColorDefinition> Colors { get; } = new();
        public List<CalendarListEntry> Calendars { get; } = new();
        public Dictionary<string, List<Event>> Events { get; } = new();
    }
}

namespace Google.Apis.Calendar.v3.Data
{
    public class ColorDefinition
    {
        public string Background { get; set; }
    }

    public class Colors
    {
        public IDictionary<string, ColorDefinition> Calendar { get; set; }
    }

    public class CalendarListEntry
    {
        public string Id { get; set; }
        public string Summary { get; set; }
        public string Description { get; set; }
        public string ColorId { get; set; }
        public string BackgroundColor { get; set; }
    }

    public class CalendarList
    {
        public IList<CalendarListEntry> Items { get; set; }
    }

    public class EventDateTime
    {
        public DateTime? DateTime { get; set; }

        /// <summary>The date of an all-day event, "yyyy-MM-dd".</summary>
        public string Date { get; set; }
    }

    public class Event
    {
        public string Id { get; set; }
        public string Summary { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public EventDateTime Start { get; set; }
        public EventDateTime End { get; set; }
    }

    public class Events
    {
        public IList<Event> Items { get; set; }
        public string NextPageToken { get; set; }
    }
}
