using System.Collections.Concurrent;
using ClientPlugins.Timelines.GoogleCalendar;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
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
    public void DayViewGivesTheEventsOfTheDayOfTheTickedCalendarsClampedToIt()
    {
        var (result, error) = LoadDay(Timeline("work"), new DateTime(2024, 3, 5));

        Assert.Null(error);
        Assert.Equal([("Standup (Room 4)", new DateTime(2024, 3, 5, 9, 0, 0), new DateTime(2024, 3, 5, 9, 30, 0)),
                ("Late call", new DateTime(2024, 3, 5), new DateTime(2024, 3, 5, 1, 0, 0))],
            result.Activities.Select(a => (a.DisplayName, a.StartTime, a.EndTime)));
        var activity = result.Activities.First();
        Assert.Equal(("Work", "#a4bdfc".ToRgb()), (activity.Group.DisplayName, activity.Group.Color));

        Assert.Equal(["activity: 2024-03-05 09:00 | 2024-03-05 09:30 | Work | Standup (Room 4)",
                "activity: 2024-03-05 00:00 | 2024-03-05 01:00 | Work | Late call"],
            TestHost.Run($"day {GoogleCalendarPlugin.TimelineTypeName} 2024-03-05 TimelineKey=\"{Key}\" CalendarsToShow=[\"work\"]"));
    }

    [Fact]
    public void SearchGivesTheDaysNewestFirstAndAsksNothingBeforeEnumeration()
    {
        var fetcher = TestHost.Host.Timelines.ActivityFetchers[GoogleCalendarPlugin.SourceTypeName];
        var from = new DateTime(2024, 3, 4).ToTimestamp();

        Assert.Equal(["Review", "Standup (Room 4)", "Late call", "Late call", "Prep"], fetcher.Enumerate(Timeline("work"), from, from + 2, null, false).Select(a => a.DisplayName));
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

    /// <summary>A new add-timeline wizard and the names of the properties it says have changed.</summary>
    private static (AddGoogleCalendarTimelineViewModel Wizard, ConcurrentQueue<string> Changed) Wizard()
    {
        var wizard = (AddGoogleCalendarTimelineViewModel)TestHost.Host.Timelines.AddTimelineViewModelFactories[GoogleCalendarPlugin.SourceTypeName]();
        var changed = new ConcurrentQueue<string>();
        wizard.PropertyChanged += (_, e) => changed.Enqueue(e.PropertyName);
        return (wizard, changed);
    }

    [Fact]
    public void WizardShowsAFailedSignInOrCalendarLoadAndSignsInOnce()
    {
        // Editing a timeline with no stored token: sign-in would need a browser, which fails here.
        var (editing, changed) = Wizard();
        var timeline = Timeline("work");
        timeline.TimelineKey = "no-token";
        editing.State.EditedTimeline = timeline;
        editing.OnViewLoaded(false);
        Assert.True(SpinWait.SpinUntil(() => changed.Contains(nameof(editing.Error)), TimeSpan.FromSeconds(20)));
        Assert.NotNull(editing.Error);

        // A new timeline whose sign-in fails: the calendars are not loaded, which would sign in again.
        var (adding, addingChanged) = Wizard();
        adding.AuthorizeCommand.Execute(null);
        Assert.True(SpinWait.SpinUntil(() => addingChanged.Contains(nameof(adding.ConnectionStatusVisible)), TimeSpan.FromSeconds(20)));
        Assert.Single(addingChanged, nameof(adding.Error));
        Assert.False(adding.ConnectionSuccessful);
    }
}
