using ClientPlugins.Timelines.OutlookCalendar;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common.Win32.COM;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;
using Microsoft.Office.Interop.Outlook;
using Exception = System.Exception;

namespace Tests;

/// <summary>One class: the running Outlook is registered and removed by these tests alone.</summary>
public class OutlookCalendarTests
{
    private static readonly MAPIFolder Work = new() { Name = "Work", DefaultItemType = MAPIFolder.AppointmentItemType };
    private static readonly MAPIFolder Home = new() { Name = "Home", DefaultItemType = MAPIFolder.AppointmentItemType };

    static OutlookCalendarTests()
    {
        _ = TestHost.Host;
        var application = new Application();
        var store = new MAPIFolder { Name = "me@example.com" };
        store.Folders.Add(Work);
        store.Folders.Add(new MAPIFolder { Name = "Inbox" });
        store.Folders[1].Folders.Add(Home);
        application.Session.Folders.Add(store);
        Work.Items.Add(new AppointmentItem { Subject = "Standup", Location = "Room", Categories = "Cat1, Cat2", Start = new DateTime(2024, 3, 5, 9, 0, 0), End = new DateTime(2024, 3, 5, 9, 30, 0) });
        Work.Items.Add(new AppointmentItem { Subject = "Late call", Start = new DateTime(2024, 3, 4, 23, 0, 0), End = new DateTime(2024, 3, 5, 1, 0, 0) });
        Work.Items.Add(new AppointmentItem { Subject = "Holiday", AllDayEvent = true, Start = new DateTime(2024, 3, 5), End = new DateTime(2024, 3, 6) });
        Work.Items.Add(new AppointmentItem { Subject = "Review", Start = new DateTime(2024, 3, 6, 11, 0, 0), End = new DateTime(2024, 3, 6, 12, 0, 0) });
        Home.Items.Add(new AppointmentItem { Subject = "Dentist", Start = new DateTime(2024, 3, 5, 16, 0, 0), End = new DateTime(2024, 3, 5, 17, 0, 0) });
        MarshalEx.Register("Outlook.Application", application);
    }

    private static OutlookCalendarTimeline Timeline(bool useCategories = true)
    {
        var timeline = (OutlookCalendarTimeline)TestHost.Host.Timelines.Create(OutlookCalendarPlugin.TimelineTypeName, OutlookCalendarPlugin.TimelineTypeName);
        timeline.OutlookCalendars = [new OutlookCalendar { Name = "Work", OutlookCalendarId = Work.EntryID, Color = 0x3366ff }];
        timeline.UseCategories = useCategories;
        return timeline;
    }

    private static (DayViewLoadResult Result, Exception Error) LoadDay(Timeline timeline)
    {
        var answered = TestHost.Host.LoadDay(OutlookCalendarPlugin.SourceTypeName, timeline, new DateTime(2024, 3, 5));
        Assert.True(answered.Wait(TimeSpan.FromSeconds(20)));
        return answered.Result;
    }

    private static string Describe(Activity a) =>
        $"{a.StartTime:dd HH:mm}-{a.EndTime:dd HH:mm} {a.Group.DisplayName} #{a.Group.Color:x6} {a.DisplayName}{(a.IsActive ? "" : " (inactive)")}";

    [Fact]
    public void FolderListGivesTheCalendarFolders()
    {
        Assert.Equal([("Work", Work.EntryID), ("Home", Home.EntryID)],
            OutlookCalendarImporter.GetAllCalendarFolders().Select(f => (f.Name, f.Id)));
    }

    [Fact]
    public void DayViewClipsAndKeepsAllDayAppointmentsInactive()
    {
        var (result, error) = LoadDay(Timeline());

        Assert.Null(error);
        Assert.Equal(["05 09:00-05 09:30 Work #3366ff Standup [Room] (Cat1, Cat2)", "05 00:00-05 01:00 Work #3366ff Late call",
            "05 00:00-06 00:00 Work #3366ff Holiday (inactive)"], result.Activities.Select(Describe));
        Assert.Equal("Standup [Room]", LoadDay(Timeline(useCategories: false)).Result.Activities[0].DisplayName);
    }

    [Fact]
    public void SearchGivesTheDaysNewestFirstAndNoOutlookIsAnError()
    {
        var from = new DateTime(2024, 3, 4).ToTimestamp();
        Assert.Equal(["Review", "Holiday", "Standup [Room] (Cat1, Cat2)", "Late call", "Late call"],
            TestHost.Host.Timelines.ActivityFetchers[OutlookCalendarPlugin.SourceTypeName].Enumerate(Timeline(), from, from + 2, null, false).Select(a => a.DisplayName));

        var application = MarshalEx.GetActiveObject("Outlook.Application");
        MarshalEx.Register("Outlook.Application", null);
        try
        {
            var (result, error) = LoadDay(Timeline());
            Assert.Null(result);
            Assert.IsType<System.Runtime.InteropServices.COMException>(error);
        }
        finally
        {
            MarshalEx.Register("Outlook.Application", application);
        }
    }
}
