namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    using System.Windows.Controls;

    using Finkit.ManicTime.Client.Main.Views;

    /// <inheritdoc />
    public partial class AddOutlookCalendarSourceTimelineView : ViewControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AddOutlookCalendarSourceTimelineView" /> class.
        /// </summary>
        public AddOutlookCalendarSourceTimelineView()
        {
            // InitializeComponent is generated from the XAML markup and must run before the view
            // is used; without it the declared content is never built.
            this.InitializeComponent();
        }
    }
}
