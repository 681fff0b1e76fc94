/*
 * Code-behind for the Exchange calendar wizard page view, whose constructor only loads the layout
 * defined in XAML.
 */
using System.Windows.Controls;
using Finkit.ManicTime.Client.Main.Views;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
    public partial class AddExchangeCalendarSourceTimelineView : ViewControl
    {
        public AddExchangeCalendarSourceTimelineView()
        {
            InitializeComponent();
        }
    }
}
