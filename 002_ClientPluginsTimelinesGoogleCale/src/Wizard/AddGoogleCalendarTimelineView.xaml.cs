/*
 * Code-behind for the add-timeline wizard view; its constructor only loads the XAML markup.
 */
using Finkit.ManicTime.Client.Main.Views;
using System.Windows.Controls;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    public partial class AddGoogleCalendarTimelineView : ViewControl
    {

        public AddGoogleCalendarTimelineView()
        {
            InitializeComponent();
        }
    }
}
