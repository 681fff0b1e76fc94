using ClientPlugins.Timelines.GoogleCalendar;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Util.Store;

namespace Tests;

public class GoogleCalendarTests
{
    private const string Key = "google-timeline";

    static GoogleCalendarTests()
    {
        _ = TestHost.Host;
        // A stored token for the timeline key: sign-in opens no browser.
        new FileDataStore(TestHost.Content, true).StoreAsync(Key,
            new TokenResponse { AccessToken = "access", RefreshToken = "refresh", ExpiresInSeconds = 3600, IssuedUtc = DateTime.UtcNow }).Wait();
        var account = CalendarService.Account;
        account.Colors["1"] = new ColorDefinition { Background = "#a4bdfc" };
        account.Colors["2"] = new ColorDefinition { Background = "#7ae7bf" };
        account.Calendars.Add(new CalendarListEntry { Id = "work", Summary = "Work", ColorId = "1" });
        account.Calendars.Add(new CalendarListEntry { Id = "home", Summary = "Home", ColorId = "2" });
        account.Calendars.Add(new CalendarListEntry { Id = "broken", Summary = "Broken", ColorId = "9" });
        account.Events["work"] = [Event("prep", "Prep", "", "2024-03-04 14:00", "2024-03-04 15:00"),
            Event("standup", "Standup", "Room 4", "2024-03-05 09:00", "2024-03-05 09:30"),
            Event("late", "Late call", "", "2024-03-04 23:00", "2024-03-05 01:00"),
            new Event { Id = "holiday", Summary = "Holiday", Start = new EventDateTime { Date = "2024-03-05" }, End = new EventDateTime { Date = "2024-03-06" } },
            Event("review", "Review", "", "2024-03-06 11:00", "2024-03-06 12:00")];
        account.Events["home"] = [Event("dentist", "Dentist", "", "2024-03-05 16:00", "2024-03-05 17:00")];
    }

    private static Event Event(string id, string summary, string location, string start, string end) => new()
    {
        Id = id,
        Summary = summary,
        Location = location,
        Start = new EventDateTime { DateTime = DateTime.Parse(start) },
        End = new EventDateTime { DateTime = DateTime.Parse(end) },
    };

    private static GoogleCalendarTimeline Timeline(params string[] calendars)
    {
        var timeline = (GoogleCalendarTimeline)TestHost.Host.Timelines.Create(GoogleCalendarPlugin.TimelineTypeName, "n/a");
        timeline.TimelineKey = Key;
        timeline.CalendarsToShow = calendars.Length == 0 ? null : calendars;
        return timeline;
    }

    private static (DayViewLoadResult Result, Exception Error) LoadDay(Timeline timeline, DateTime day)
    {
        var answered = TestHost.Host.LoadDay(GoogleCalendarPlugin.SourceTypeName, timeline, day);
        Assert.True(answered.Wait(TimeSpan.FromSeconds(20)));
        return answered.Result;
    }

    [Fact]
    public void DayViewGivesTheEventsInsideTheDayOfTheTickedCalendars()
    {
        var (result, error) = LoadDay(Timeline("work"), new DateTime(2024, 3, 5));

        Assert.Null(error);
        var activity = Assert.Single(result.Activities);
        Assert.Equal(("Standup (Room 4)", new DateTime(2024, 3, 5, 9, 0, 0), new DateTime(2024, 3, 5, 9, 30, 0)),
            (activity.DisplayName, activity.StartTime, activity.EndTime));
        Assert.Equal(("Work", "#a4bdfc".ToRgb()), (activity.Group.DisplayName, activity.Group.Color));

        Assert.Equal(["activity: 2024-03-05 09:00 | 2024-03-05 09:30 | Work | Standup (Room 4)"],
            TestHost.Run($"day {GoogleCalendarPlugin.TimelineTypeName} 2024-03-05 TimelineKey=\"{Key}\" CalendarsToShow=[\"work\"]"));
    }

    [Fact]
    public void SearchGivesTheDaysNewestFirstAndAsksNothingBeforeEnumeration()
    {
        var fetcher = TestHost.Host.Timelines.ActivityFetchers[GoogleCalendarPlugin.SourceTypeName];
        var from = new DateTime(2024, 3, 4).ToTimestamp();

        Assert.Equal(["Review", "Standup (Room 4)", "Prep"], fetcher.Enumerate(Timeline("work"), from, from + 2, null, false).Select(a => a.DisplayName));
        // Enumerate of a timeline of another type does not fail until it is enumerated.
        var lazy = fetcher.Enumerate(new Timeline(null, "other", "other", _ => ""), from, from + 2, null, false);
        Assert.Throws<InvalidCastException>(() => lazy.ToList());
    }

    [Fact]
    public void NoTickedCalendarGivesNothingAndAFailedLookupReachesTheCallback()
    {
        Assert.Empty(LoadDay(Timeline(), new DateTime(2024, 3, 5)).Result.Activities);

        var (result, error) = LoadDay(Timeline("broken"), new DateTime(2024, 3, 5));
        Assert.Null(result);
        Assert.IsType<KeyNotFoundException>(error.GetBaseException());
    }
}
