/*
 * Registers the Google Calendar timeline type with the host when the plugin is constructed. Both
 * type names share one string, which keys the timeline factory and every source registration. As a
 * result, the day view loader, the add-timeline wizard view model and the activity fetcher all
 * attach to the same source.
 */
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.GoogleCalendar;

[Plugin]
public class GoogleCalendarPlugin
{
    public const string SourceTypeName = "ManicTime/GoogleCalendar";
    public const string TimelineTypeName = "ManicTime/GoogleCalendar";

    private const string NamePropertyKey = "ManicTime.Plugin.GoogleCalendar.Name";

    public GoogleCalendarPlugin(ITranslator translator, ITimelineTypeRegistry timelineTypeRegistry, ISourceTypeRegistry sourceTypeRegistry, PluginContext pluginContext, GoogleCalendarDayViewLoader loader, Func<AddGoogleCalendarTimelineViewModel> createAddGoogleCalendarTimelineViewModel, GoogleCalendarActivityFetcher googleCalendarActivityFetcher)
    {
        // Display names are passed as lambdas, so the translation is looked up when a name is
        // requested rather than at registration.
        TimelineType timelineType = new TimelineType(pluginContext.Spec, TimelineTypeName, () => translator.GetTranslation(NamePropertyKey)).WithAllowMultipleInstances();
        // Each call to the factory builds a new GoogleCalendarTimeline whose display name falls
        // back to the timeline type's default display name.
        timelineTypeRegistry.RegisterTimelineFactory(TimelineTypeName, () => new GoogleCalendarTimeline(timelineType, TimelineTypeName, TimelineTypeName, a => a.TimelineType.GetDefaultDisplayName()));
        timelineTypeRegistry.RegisterTimeline(timelineType);
        sourceTypeRegistry.RegisterSourceType(new SourceType(SourceTypeName, () => translator.GetTranslation(NamePropertyKey), 8).WithHelpTopic(WebTopics.HelpAddGoogleTimeline));
        sourceTypeRegistry.RegisterDayViewLoader(SourceTypeName, loader);
        sourceTypeRegistry.RegisterAddTimelineViewModelFactory(SourceTypeName, createAddGoogleCalendarTimelineViewModel);
        sourceTypeRegistry.RegisterActivityFetcher(SourceTypeName, googleCalendarActivityFetcher);
    }
}
