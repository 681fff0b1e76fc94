using Finkit.ManicTime.Client.Wizard;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Diagnostics;
using Finkit.ManicTime.Shared.Plugins;

namespace ClientPlugins.Timelines.GoogleCalendar;

/// <summary>
/// The two names share one value, so the source and the timeline are identified by the same string.
/// </summary>
[Plugin]
public class GoogleCalendarPlugin
{
    public const string SourceTypeName = "ManicTime/GoogleCalendar";
    public const string TimelineTypeName = "ManicTime/GoogleCalendar";

    private const string NamePropertyKey = "ManicTime.Plugin.GoogleCalendar.Name";
}
