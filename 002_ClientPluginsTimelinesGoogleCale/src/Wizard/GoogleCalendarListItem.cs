using System.Windows.Media;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard;

/// <summary>
/// One calendar of the account as the wizard lists it; IsChecked marks it to be shown.
/// </summary>
public class GoogleCalendarListItem
{
    public bool IsChecked { get; set; }
    public string Summary { get; set; }
    public string Id { get; set; }
    public string Description { get; set; }
    public Brush BackgroundColor { get; set; }
}
