/*
 * Lets the user pick Outlook calendar folders, a title, a refresh interval in seconds and whether
 * categories are used, then builds or updates an OutlookCalendarTimeline from those choices. When
 * the view loads, it lists the calendar folders and, if a timeline is being edited, restores that
 * timeline's settings. Moving to the next page runs CanCreate on a background task. CanCreate goes
 * back onto the UI dispatcher to check the interval and call CreateTimeline. CreateTimeline
 * imports the current day's events before handing the timeline to the shared wizard state, and any
 * exception is kept in Error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard;

public class AddOutlookCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
{
    private readonly ITimelineFactory timelineFactory;
    private readonly ITimelineEntityFactory timelineEntityFactory;
    private readonly GlobalAppSettings globalAppSettings;
    /// <summary>
    /// Kept as text for the bound input; it holds seconds and is parsed only when the timeline is
    /// built.
    /// </summary>
    private string updateInterval;
    private string title;
    private List<OutlookCalendarModelItem> outlookCalendars;
    private bool connectionStatusVisible;
    private Exception error;
    private bool useCategories;

    public string UpdateInterval
    {
        get => updateInterval;
        set
        {
            if (updateInterval == value) return;
            updateInterval = value;
            OnPropertyChanged(nameof(UpdateInterval));
        }
    }

    public string Title
    {
        get => title;
        set
        {
            if (title == value) return;
            title = value;
            OnPropertyChanged(nameof(Title));
        }
    }

    public List<OutlookCalendarModelItem> OutlookCalendars
    {
        get => outlookCalendars;
        set
        {
            if (ReferenceEquals(outlookCalendars, value)) return;
            outlookCalendars = value;
            OnPropertyChanged(nameof(OutlookCalendars));
        }
    }

    public bool ConnectionStatusVisible
    {
        get => connectionStatusVisible;
        set
        {
            if (connectionStatusVisible == value) return;
            connectionStatusVisible = value;
            OnPropertyChanged(nameof(ConnectionStatusVisible));
        }
    }

    public Exception Error
    {
        get => error;
        set
        {
            if (ReferenceEquals(error, value)) return;
            error = value;
            OnPropertyChanged(nameof(Error));
        }
    }

    /// <summary>
    /// Computed from the list with no change notification of its own; true only when there are two
    /// or more folders.
    /// </summary>
    public bool MultipleCalendars => OutlookCalendars is not null && OutlookCalendars.Count > 1;

    public bool UseCategories
    {
        get => useCategories;
        set
        {
            if (useCategories == value) return;
            useCategories = value;
            OnPropertyChanged(nameof(UseCategories));
        }
    }

    public AddOutlookCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory, ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
    {
        this.timelineFactory = timelineFactory;
        this.timelineEntityFactory = timelineEntityFactory;
        this.globalAppSettings = globalAppSettings;
        // Name and Title start with the same translated text; Title is replaced when an existing
        // timeline is edited.
        Name = Translation.Current["TxtAddOutlookCalendarTimeline"];
        Title = Translation.Current["TxtAddOutlookCalendarTimeline"];
        UpdateInterval = "30";
        HelpTopic = WebTopics.HelpAddOutlookTimeline;
        UseCategories = true;
    }

    public override void OnViewLoaded(bool isReloaded)
    {
        base.OnViewLoaded(isReloaded);
        var calendarFolders = OutlookCalendarImporter.GetAllCalendarFolders();
        OutlookCalendars = calendarFolders.Select((folder) => new OutlookCalendarModelItem { OutlookCalendarFolder = folder }).ToList();
        // When exactly one folder exists, it is preselected so the user can finish without ticking
        // it.
        if (OutlookCalendars.Count() == 1)
        {
            foreach (var outlook in OutlookCalendars)
            {
                outlook.IsChecked = true;
            }
        }

        if (State.EditedTimeline is not null)
        {
            // Folders whose Id matches a calendar already saved on the edited timeline are ticked;
            // this assumes the edited timeline is an OutlookCalendarTimeline. Saved calendars with
            // no matching folder are not listed.
            foreach (var outlookCalendar in OutlookCalendars.Where((document) => ((OutlookCalendarTimeline)State.EditedTimeline).OutlookCalendars.Any((item) => item.OutlookCalendarId == document.OutlookCalendarFolder.Id)))
            {
                outlookCalendar.IsChecked = true;
            }

            Title = string.IsNullOrEmpty(State.EditedTimeline.DisplayName) ? Translation.Current["TxtNewTimelineClass"] : State.EditedTimeline.DisplayName;
            // The interval is shown in seconds, so a 30-minute interval appears as 1800.
            UpdateInterval = State.EditedTimeline.UpdateInterval.TotalSeconds.ToString();
            UseCategories = ((OutlookCalendarTimeline)State.EditedTimeline).UseCategories;
        }

        // Raised again after the IsChecked changes above; the setter would skip this because the
        // list reference has not changed.
        OnPropertyChanged(nameof(OutlookCalendars));
    }

    public override Task<bool> CanMoveToNextPage()
    {
        // The pool thread then blocks in Dispatcher.Invoke, so the actual work runs on the UI
        // thread.
        return Task.Run(CanCreate);
    }

    /// <summary>
    /// Keeps the color a calendar already has on the edited timeline; new timelines and newly
    /// picked calendars get RGB 255, 20, 20.
    /// </summary>
    private int GetColorFromSharedData(string calendarId)
    {
        if (State.EditedTimeline is not null)
        {
            var currentCalendar = ((OutlookCalendarTimeline)State.EditedTimeline).OutlookCalendars.SingleOrDefault((item) => item.OutlookCalendarId == calendarId);
            if (currentCalendar is not null)
            {
                return currentCalendar.Color;
            }
        }

        return ColorHelper.RgbValuesToColor(255, 20, 20);
    }

    private bool CreateTimeline()
    {
        try
        {
            // Only ticked folders are converted. If none are ticked, false is returned without
            // setting Error, and CanCreate still shows the connection status.
            var outlookCalendars = OutlookCalendars.Where((item) => item.IsChecked).Select(OutlookCalendarAsSimpleCalendar).ToList();
            if (outlookCalendars.Count == 0)
            {
                return false;
            }

            OutlookCalendarTimeline calendarTimeline;
            if (State.EditedTimeline is null)
            {
                calendarTimeline = (OutlookCalendarTimeline)timelineFactory.Create("OutlookCalendarTimeline", "OutlookCalendarTimeline");
                calendarTimeline.SourceTypeName = "OutlookCalendarTimeline";
            }
            else
            {
                calendarTimeline = (OutlookCalendarTimeline)State.EditedTimeline;
            }

            calendarTimeline.DisplayName = !string.IsNullOrEmpty(Title) ? Title : Translation.Current["TxtNewTimelineClass"];
            // An empty interval falls back to 30 seconds. Non-numeric text would throw in
            // int.Parse and end up in Error, but CanCreate has already reset such text to "30".
            calendarTimeline.UpdateInterval = TimeSpan.FromSeconds(string.IsNullOrEmpty(UpdateInterval) ? 30.0 : int.Parse(UpdateInterval));
            calendarTimeline.OutlookCalendars = outlookCalendars;
            calendarTimeline.UseCategories = UseCategories;
            calendarTimeline.SourceAddress = "";

            // Imports events from today's midnight to tomorrow's midnight, using the day start
            // shift from the settings snapshot. The two factories create groups and activities
            // tied to this timeline. An exception here skips the add or update below.
            OutlookCalendarImporter.GetEvents(outlookCalendars, UseCategories, () => timelineEntityFactory.Create<Group>(calendarTimeline), () => timelineEntityFactory.Create<Activity>(calendarTimeline), Clock.Now().Date, Clock.Now().AddDays(1.0).Date, (TimeSpan)globalAppSettings.GetSnapshot(null, false).GetDayStartShift());

            if (State.EditedTimeline is null)
            {
                // New timelines are added to the wizard state; edited ones are updated in place.
                State.AddTimeline(calendarTimeline);
            }
            else
            {
                State.UpdateTimeline(calendarTimeline);
            }
        }
        catch (Exception ex)
        {
            Error = ex;
            return false;
        }

        return true;
    }

    public override WizardModel<TimelineEditorWizardState> GetNextPage()
    {
        // No further page follows, which matches IsLastPage.
        return null;
    }

    public override bool IsLastPage => true;

    private bool CanCreate()
    {
        // Invoke blocks the background caller until the delegate finishes, so the bound properties
        // are read and written only on the UI thread.
        return Application.Current.Dispatcher.Invoke(() =>
        {
            // Empty or non-numeric text is replaced before building; for example, "abc" becomes
            // "30", which is 30 seconds.
            if (string.IsNullOrEmpty(UpdateInterval) ||
                !int.TryParse(UpdateInterval, out _))
            {
                UpdateInterval = "30";
            }

            // Any failure, whether no calendar is ticked or an exception is stored in Error, shows
            // the connection status and keeps the wizard on this page.
            if (!CreateTimeline())
            {
                ConnectionStatusVisible = true;
                return false;
            }

            return true;
        });
    }

    /// <summary>
    /// Turns a picked folder into the stored calendar record, using the folder's Name and Id and
    /// the color chosen by GetColorFromSharedData.
    /// </summary>
    private OutlookCalendar OutlookCalendarAsSimpleCalendar(OutlookCalendarModelItem item)
    {
        return new OutlookCalendar()
        {
            Name = item.OutlookCalendarFolder.Name,
            OutlookCalendarId = item.OutlookCalendarFolder.Id,
            Color = GetColorFromSharedData(item.OutlookCalendarFolder.Id),
        };
    }
}
