// Stand-in for the host program's views and wizards: a base view control, the wizard page model
// and its state, commands, help topics. The host's windows are not rebuilt: an error shown to the
// user is logged.
using System.ComponentModel;
using System.Windows.Input;
using Finkit.ManicTime.Plugins.Timelines;

namespace Finkit.ManicTime.Client.Main.Views
{
    public class ViewControl : System.Windows.Controls.UserControl
    {
    }
}

namespace Finkit.ManicTime.Common.Core
{
    public class DelegateCommand(Action execute) : ICommand
    {
        private bool _canExecute = true;

        public event EventHandler CanExecuteChanged;

        public bool CanExecute
        {
            get => _canExecute;
            set
            {
                _canExecute = value;
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        bool ICommand.CanExecute(object parameter) => CanExecute;

        public void Execute(object parameter) => execute();
    }
}

namespace Finkit.ManicTime.Client.Views
{
    public enum MessageButtons { Ok, Cancel }

    public static class WebTopics
    {
        public const string HelpAddExchangeTimeline = "help/add-exchange-timeline";
        public const string HelpAddGoogleTimeline = "help/add-google-timeline";
        public const string HelpAddOutlookTimeline = "help/add-outlook-timeline";
    }

    public static class ViewHelper
    {
        public static void ShowError(object windowHost, Exception error)
        {
            if (error != null)
                Shared.Logging.ApplicationLog.WriteError(error.Message);
        }
    }

    /// <summary>What the add-timeline wizard edits: the timeline being edited (null for a new one)
    /// and the timelines it adds or updates.</summary>
    public class TimelineEditorWizardState
    {
        public Timeline EditedTimeline { get; set; }
        public List<Timeline> AddedTimelines { get; } = new();
        public List<Timeline> UpdatedTimelines { get; } = new();

        public void AddTimeline(Timeline timeline) => AddedTimelines.Add(timeline);

        public void UpdateTimeline(Timeline timeline) => UpdatedTimelines.Add(timeline);
    }

    public abstract class WizardModel<TState> : INotifyPropertyChanged where TState : new()
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public event Action<MessageButtons> CloseRequested;

        public TState State { get; set; } = new();
        public string Name { get; set; }
        public string HelpTopic { get; set; }
        public bool IsRefreshing { get; set; }
        public bool ShowCancelButton { get; set; }
        public object WindowHost { get; set; }

        public virtual bool IsLastPage => false;

        public virtual void OnViewLoaded(bool isReloaded)
        {
        }

        public abstract Task<bool> CanMoveToNextPage();

        public abstract WizardModel<TState> GetNextPage();

        protected virtual void OnCancel()
        {
        }

        protected virtual bool CanGoNext() => true;

        protected void OnCloseRequested(MessageButtons result) => CloseRequested?.Invoke(result);

        protected void OnPropertyChanged(string propertyName) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
