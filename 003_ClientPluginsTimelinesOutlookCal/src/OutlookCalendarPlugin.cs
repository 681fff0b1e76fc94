using System;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime;
using Microsoft.Extensions.DependencyInjection;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>
    /// Registers the timeline type, the source type, the day view loader, the add-timeline wizard
    /// and the fetcher, all under the type name the wizard creates its timelines with.
    /// </summary>
    [Plugin]
    public class OutlookCalendarPlugin
    {
        public const string SourceTypeName = "OutlookCalendarTimeline";
        public const string TimelineTypeName = "OutlookCalendarTimeline";

        private const string NamePropertyKey = "ManicTime.Plugin.OutlookCalendar.Name";

        public OutlookCalendarPlugin(ITranslator translator, ITimelineTypeRegistry timelineTypeRegistry, ISourceTypeRegistry sourceTypeRegistry, PluginContext pluginContext, OutlookCalendarDayViewLoader loader, Func<AddOutlookCalendarSourceTimelineViewModel> createAddOutlookCalendarSourceTimelineViewModel, OutlookCalendarActivityFetcher outlookCalendarActivityFetcher)
        {
            TimelineType timelineType = new TimelineType(pluginContext.Spec, TimelineTypeName, () => translator.GetTranslation(NamePropertyKey)).WithAllowMultipleInstances();
            timelineTypeRegistry.RegisterTimelineFactory(TimelineTypeName, () => new OutlookCalendarTimeline(timelineType, TimelineTypeName, TimelineTypeName, a => a.TimelineType.GetDefaultDisplayName()));
            timelineTypeRegistry.RegisterTimeline(timelineType);
            sourceTypeRegistry.RegisterSourceType(new SourceType(SourceTypeName, () => translator.GetTranslation(NamePropertyKey), 9).WithHelpTopic(WebTopics.HelpAddOutlookTimeline));
            sourceTypeRegistry.RegisterDayViewLoader(SourceTypeName, loader);
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(SourceTypeName, createAddOutlookCalendarSourceTimelineViewModel);
            sourceTypeRegistry.RegisterActivityFetcher(SourceTypeName, outlookCalendarActivityFetcher);
        }
    }

    /// <summary>
    /// The loader and the fetcher are singletons; the wizard view model is transient, so each add
    /// dialog gets a fresh one.
    /// </summary>
    public class OutlookCalendarPluginServiceConfigurator : IServiceConfigurator
    {
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddTransient<AddOutlookCalendarSourceTimelineViewModel>();
            services.AddSingleton<OutlookCalendarDayViewLoader>();
            services.AddSingleton<OutlookCalendarActivityFetcher>();
        }
    }
}
