/*
 * Drives a single, final wizard page that links a calendar timeline to a Google account and
 * chooses which calendars it shows. For a new timeline, the authorize command first gets a
 * credential under a fresh key and then loads the calendar list. For an existing timeline, the
 * list loads when the view loads, using the timeline's stored key, and the calendars it already
 * shows come up ticked. Finishing checks the ticked calendars on the UI dispatcher from a
 * background task, then adds or updates the timeline in the shared wizard state. Cancelling during
 * sign-in stops the pending credential request and closes the wizard.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Shared.Helpers;
using Google.Apis.Auth.OAuth2;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard;

public class AddGoogleCalendarTimelineViewModel : WizardModel<TimelineEditorWizardState>
{
	public DelegateCommand AuthorizeCommand { get; private set; }

	public string? Title
	{
		get => title;
		set
		{
			if (title == value) return;
			title = value;
			OnPropertyChanged(nameof(Title));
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
			// ConnectionSuccessful is computed and has no setter, so its change is raised here to
			// refresh the status view whenever that view is shown or hidden.
			OnPropertyChanged(nameof(ConnectionSuccessful));
		}
	}

	public Exception? Error
	{
		get => error;
		set
		{
			if (error == value) return;
			error = value;
			OnPropertyChanged(nameof(Error));
			// Every change, including a reset to null, is also passed to ViewHelper.ShowError.
			ViewHelper.ShowError(WindowHost, error);
		}
	}

	public GoogleCalendarListItem[]? CalendarList
	{
		get => calendarList;
		set
		{
			if (calendarList == value) return;
			calendarList = value;
			OnPropertyChanged(nameof(CalendarList));
		}
	}

	public bool CalendarListVisible
	{
		get => calendarListVisible;
		set
		{
			if (calendarListVisible == value) return;
			calendarListVisible = value;
			OnPropertyChanged(nameof(CalendarListVisible));
		}
	}

	/// <summary>
	/// An edited timeline counts as connected without signing in, while a new one needs the
	/// credential from OnAuthorize. Any error held in Error makes this false.
	/// </summary>
	public bool ConnectionSuccessful => (State.EditedTimeline != null || userCredential != null) && Error == null;

	private readonly ITimelineFactory timelineFactory;
	private readonly GoogleCalendarService googleCalendarService;
	/// <summary>
	/// Created once per view model. It is used to request the credential and load calendars for a
	/// new timeline, and it becomes that timeline's TimelineKey, so the saved timeline refers to
	/// the key the sign-in used.
	/// </summary>
	private readonly string timelineKey = Guid.NewGuid().ToString();

	private string? title;
	private bool connectionStatusVisible;
	private Exception? error;
	private GoogleCalendarListItem[]? calendarList;
	private bool calendarListVisible;
	private UserCredential? userCredential;
	private CancellationTokenSource? authCancellationSource;

	#region Constructors

	public AddGoogleCalendarTimelineViewModel(
		ITimelineFactory timelineFactory,
		GoogleCalendarService googleCalendarService)
	{
		this.timelineFactory = timelineFactory;
		this.googleCalendarService = googleCalendarService;
		Name = Translation.Current["GoogleCalendar_AddWizard_Name"];
		Title = Translation.Current["GoogleCalendar_AddWizard_Name"];
		HelpTopic = WebTopics.HelpAddGoogleTimeline;

		AuthorizeCommand = new DelegateCommand(OnAuthorize);
	}
	#endregion Constructors

	public override async void OnViewLoaded(bool isReloaded)
	{
		base.OnViewLoaded(isReloaded);
		var isNewTimeline = State.EditedTimeline == null;
		if (!isNewTimeline)
		{
			Title = string.IsNullOrEmpty(State.EditedTimeline!.DisplayName)
						? Translation.Current["AddGoogleCalendarTimelineViewModel_DefaultTitle"]
						: State.EditedTimeline.DisplayName;

			// Async void: a failed load is shown through Error and does not escape.
			try
			{
				await PopulateCalendarsAsync();
			}
			catch (Exception exception)
			{
				Error = exception;
			}
		}

		// Only a new timeline needs sign-in. An edited one reuses its stored key, so the command
		// is disabled for it.
		AuthorizeCommand.CanExecute = isNewTimeline;
	}

	private async void OnAuthorize()
	{
		try
		{
			IsRefreshing = true;
			// Kept in a field so OnCancel can cancel the pending sign-in. The finally block clears
			// it, so a later cancel no longer finds it.
			authCancellationSource = new CancellationTokenSource();
			ShowCancelButton = true;
			await CheckAccessAsync(authCancellationSource.Token);
		}
		catch (OperationCanceledException)
		{
			// ignore
		}
		catch (Exception exception)
		{
			// Clearing the credential makes ConnectionSuccessful false and skips the calendar load
			// below.
			userCredential = null;
			Error = exception;
		}
		finally
		{
			ShowCancelButton = false;
			IsRefreshing = false;
			authCancellationSource = null;
		}

		// Calendars are loaded only with a credential, so a failed or cancelled sign-in starts no
		// new one. Any error from loading replaces the earlier one in Error.
		try
		{
			if (userCredential != null)
				await PopulateCalendarsAsync();
		}
		catch (Exception exception)
		{
			Error = exception;
		}

		OnPropertyChanged(nameof(ConnectionSuccessful));
		ConnectionStatusVisible = true;
	}

	private async Task<bool> CheckAccessAsync(CancellationToken cancellationToken)
	{
		userCredential = await googleCalendarService.GetCredentialsAsync(timelineKey, cancellationToken);
		return userCredential != null;
	}

	private async Task PopulateCalendarsAsync()
	{
		GoogleCalendarTimeline? timeline = null;
		if (State.EditedTimeline != null)
		{
			timeline = (GoogleCalendarTimeline) State.EditedTimeline;
		}

		// An edited timeline loads its list with its saved TimelineKey, while a new one uses the
		// key generated for this page.
		CalendarList = timeline == null
							? await googleCalendarService.GetCalendarList(timelineKey)
							: await googleCalendarService.GetCalendarList(timeline.TimelineKey);

		// Only calendars whose Id appears in CalendarsToShow get ticked; the rest keep the state
		// the service returned.
		if (timeline?.CalendarsToShow != null)
		{
			CalendarList.Each(calendar =>
			{
				if (timeline.CalendarsToShow.Contains(calendar.Id))
				{
					calendar.IsChecked = true;
				}
			});
		}

		CalendarListVisible = true;
	}

	private bool SetupDefaultTimeline()
	{
		// The check sets bound properties and Error, so it runs on the UI thread.
		// CanMoveToNextPage calls this from a worker task, and Invoke blocks that task until the
		// check returns.
		return Application.Current.Dispatcher.Invoke(SetupDefaultTimelineInner);
	}

	private bool SetupDefaultTimelineInner()
	{
		return CheckSetupDefaultTimeline();
	}

	private bool CheckSetupDefaultTimeline()
	{
		ConnectionStatusVisible = false;
		// A new timeline with no credential returns false without setting an error, leaving the
		// status hidden.
		if (State.EditedTimeline == null && userCredential == null)
			return false;

		GoogleCalendarTimeline info;
		if (State.EditedTimeline == null)
		{
			info = (GoogleCalendarTimeline) timelineFactory.Create(GoogleCalendarPlugin.TimelineTypeName, "n/a");
			info.SourceTypeName = GoogleCalendarPlugin.SourceTypeName;
			info.TimelineKey = timelineKey;
			info.SourceAddress = "";
		}
		else
		{
			info = (GoogleCalendarTimeline) State.EditedTimeline;
		}

		info.DisplayName = !string.IsNullOrEmpty(Title)
						? Title
						: Translation.Current["GoogleCalendar_TimelineAdd_DefaultName"];

		// Both added and edited timelines get a one-minute update interval.
		info.UpdateInterval = TimeSpan.FromMinutes(1);

		// A calendar list that did not load counts as none ticked. At least one calendar must stay
		// ticked, otherwise the page reports an error and does not advance.
		var calendars = CalendarList?.Where(c => c.IsChecked).ToArray() ?? Array.Empty<GoogleCalendarListItem>();
		if (!calendars.Any())
		{
			Error = new ArgumentException("You need to check at least one calendar");
			ConnectionStatusVisible = true;
			return false;
		}

		info.CalendarsToShow = calendars.Select(c => c.Id).ToArray();

		// An edited timeline has been changed in place above and is then passed to UpdateTimeline.
		if (State.EditedTimeline == null)
			State.AddTimeline(info);
		else
			State.UpdateTimeline(info);

		return true;
	}


	#region WizardModel methods overrides
	public override async Task<bool> CanMoveToNextPage()
	{
		// Starting a task keeps the caller from blocking while SetupDefaultTimeline waits on the
		// dispatcher.
		return await Task.Factory.StartNew(SetupDefaultTimeline);
	}

	public override WizardModel<TimelineEditorWizardState>? GetNextPage()
	{
		// No next page; together with IsLastPage this makes the page the wizard's end.
		return null;
	}

	public override bool IsLastPage => true;

	protected override void OnCancel()
	{
		var cancelSource = authCancellationSource;
		// Outside a sign-in the source is null, so this override neither cancels nor requests a
		// close.
		if (cancelSource != null)
		{
			authCancellationSource!.Cancel();
			OnCloseRequested(MessageButtons.Cancel);
		}
	}
	#endregion WizardModel methods overrides
}
