/*
 * View model for the wizard page that adds or edits an Exchange calendar timeline, and the last
 * page of that wizard. When the view loads with an existing timeline, it fills the title, update
 * interval and shared Office 365 credentials from that timeline, then runs an automatic connection
 * test. The test refreshes a token and requests today's calendar items. Success sets
 * IsAuthSuccess; failure stores and logs the exception and shows the status. CanMoveToNextPage
 * validates the interval on the UI dispatcher, resetting bad input to "10", and then defers to the
 * base CanGoNext.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
    public partial class AddExchangeCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly ITimelineFactory _timelineFactory;
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly Office365Authentication _office365Authentication;
        private readonly Office365Credentials _office365Credentials;
        private readonly Office365CalendarService _office365CalenderService;
        private readonly IPE iIpe;
        private readonly GlobalAppSettings _globalAppSettings;

        /// <summary>
        /// Passed negated to RefreshTokenSilentlyAsync, so the automatic test on load passes false
        /// and a test from the command passes true.
        /// </summary>
        private bool _isLoading;

        public DelegateCommand TestConnectionCommand { get; set; }

        /// <summary>
        /// Held as text so any input can be bound; CanDoNext is what checks that it parses as an
        /// int.
        /// </summary>
        private string _updateInterval;
        public string UpdateInterval
        {
            get => _updateInterval;
            set
            {
                // Raises no change notification when the value is unchanged, as the other bound
                // properties here also do.
                if (_updateInterval == value)
                    return;

                _updateInterval = value;
                OnPropertyChanged("UpdateInterval");
            }
        }

        private string _title;
        public string Title
        {
            get => _title;
            set
            {
                if (_title == value)
                    return;

                _title = value;
                OnPropertyChanged("Title");
            }
        }

        private bool _connectionStatusVisible;
        public bool ConnectionStatusVisible
        {
            get => _connectionStatusVisible;
            set
            {
                if (_connectionStatusVisible == value)
                    return;

                _connectionStatusVisible = value;
                OnPropertyChanged("ConnectionStatusVisible");
            }
        }

        private bool _isAuthSuccess;
        public bool IsAuthSuccess
        {
            get => _isAuthSuccess;
            set
            {
                if (_isAuthSuccess == value)
                    return;

                _isAuthSuccess = value;
                OnPropertyChanged("IsAuthSuccess");
            }
        }

        /// <summary>
        /// Holds the exception from the last failed test and is cleared to null when each test
        /// starts.
        /// </summary>
        private Exception _error;
        public Exception Error
        {
            get => _error;
            set
            {
                if (_error == value)
                    return;

                _error = value;
                OnPropertyChanged("Error");
            }
        }

        /// <summary>
        /// A new timeline starts with a 10-second interval and IsAuthSuccess false until a test
        /// completes, and the test command can always run.
        /// </summary>
        public AddExchangeCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory,
            ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials,
            Office365Authentication authentication, Office365CalendarService office365CalenderService,
            IPE iIpe, GlobalAppSettings globalAppSettings)
        {
            _timelineFactory = timelineFactory;
            _timelineEntityFactory = timelineEntityFactory;
            _office365Credentials = credentials;
            _office365Authentication = authentication;
            _office365CalenderService = office365CalenderService;
            this.iIpe = iIpe;
            _globalAppSettings = globalAppSettings;

            Name = Translation.Current["AddExchangeCalendarTimeline"];
            Title = Translation.Current["AddExchangeCalendarTimeline"];
            UpdateInterval = "10";

            HelpTopic = WebTopics.HelpAddExchangeTimeline;
            IsAuthSuccess = false;

            TestConnectionCommand = new DelegateCommand(TestConnection) { CanExecute = true };
        }

        public override void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);

            // Editing only: for a new timeline the defaults stay and no automatic test runs.
            if (State.EditedTimeline != null)
            {
                Title = string.IsNullOrEmpty(State.EditedTimeline.DisplayName) ? Translation.Current["ExchangeCalendar"] : State.EditedTimeline.DisplayName;

                // The page expects the edited timeline to be an ExchangeCalendarTimeline.
                var timeline = (ExchangeCalendarTimeline)State.EditedTimeline;

                // An interval of five minutes gives "300"; a fractional value would fail
                // int.TryParse in CanDoNext and be reset to "10".
                UpdateInterval = State.EditedTimeline.UpdateInterval.TotalSeconds.ToString();

                // The stored token is copied into the shared credentials before the test runs.
                if (timeline.AccessToken != null)
                {
                    _office365Credentials.SetGlobalCredentialsFromTimelineOptions(timeline);
                }

                // Set only around this automatic check, which reads it before its first await, so
                // a test the user presses later signs in interactively.
                _isLoading = true;

                TestConnection();
                // TestConnection returns at its first incomplete await, so the flag may be cleared
                // while the test is still running.
                _isLoading = false;
            }
        }

        /// <summary>
        /// Every exception is caught here because an async void method has no task to carry it to a
        /// caller.
        /// </summary>
        private async void TestConnection()
        {
            try
            {
                Error = null;
                ConnectionStatusVisible = false;
                // ConfigureAwait(false) lets the rest of this method, including the property
                // updates, continue off the UI thread.
                await _office365Authentication.RefreshTokenSilentlyAsync(!_isLoading).ConfigureAwait(false);

                // The range runs from today's date at midnight to that same value.
                await _office365CalenderService.GetCalendarItems(Clock.Now().Date, Clock.Now().Date);

                // Reached only when both the token refresh and the calendar request completed
                // without throwing.
                IsAuthSuccess = true;
            }
            catch (Exception ex)
            {
                Error = ex;
                ApplicationLog.WriteError(ex);
                IsAuthSuccess = false;
                ConnectionStatusVisible = true;
            }
        }

        /// <summary>
        /// CanDoNext runs on a pool thread and blocks there until the dispatcher has run its check
        /// on the UI thread.
        /// </summary>
        public override Task<bool> CanMoveToNextPage()
        {
            return Task.Run(CanDoNext);
        }

        private int GetColorValue()
        {
            // A new timeline gets the colour made from RGB 122, 195, 52; an edited one keeps its
            // own colour.
            return State.EditedTimeline == null
                ? ColorHelper.RgbValuesToColor(122, 195, 52)
                : ((ExchangeCalendarTimeline)State.EditedTimeline).Color;
        }

        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            // No page follows this one, which matches IsLastPage.
            return null;
        }

        public override bool IsLastPage => true;

        private bool CanDoNext()
        {
            return Application.Current.Dispatcher.Invoke(() =>
            {
                // For example, "" or "abc" become "10", while "15" is kept.
                if (string.IsNullOrEmpty(UpdateInterval) || !int.TryParse(UpdateInterval, out int _))
                {
                    UpdateInterval = "10";
                }

                if (CanGoNext())
                {
                    return true;
                }

                // A refused move shows the connection status so the user sees why.
                ConnectionStatusVisible = true;
                return false;
            });
        }
    }
}
