/*
 * Registers the Exchange calendar timeline and source types with the host when the plugin object
 * is constructed. The separate configurator adds the services that this constructor and its
 * collaborators receive through dependency injection. The constructor registers in this order: a
 * timeline type, a factory for ExchangeCalendarTimeline, an entity factory for
 * SingleGroupActivity, and the timeline type itself. It then registers the source type, its day
 * view loader, its add-timeline view model factory and its activity fetcher. All of these are
 * keyed by the same type name string.
 */
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using ManicTime;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    [Plugin]
    public class ExchangeCalendarPlugin
    {
        private const string NamePropertyKeyName = "ManicTime.Plugin.ExchangeCalendar.Name";
        public ExchangeCalendarPlugin(ITranslator translator, ITimelineTypeRegistry timelineTypeRegistry, ISourceTypeRegistry sourceTypeRegistry, PluginContext pluginContext, ExchangeCalendarDayViewLoader loader, Func<AddExchangeCalendarSourceTimelineViewModel> createAddExchangeCalendarSourceTimelineViewModel, ExchangeCalendarActivityFetcher exchangeCalendarActivityFetcher)
        {
            // The name is passed as a lambda, so the translation is looked up when it is read
            // rather than at registration; WithAllowMultipleInstances lets users add more than one
            // such timeline.
            TimelineType timelineType = new TimelineType(pluginContext.Spec, "ManicTime/ExchangeCalendar", () => translator.GetTranslation(NamePropertyKeyName)).WithAllowMultipleInstances();
            // Each call to the factory creates a new timeline whose default display name comes
            // from its timeline type.
            timelineTypeRegistry.RegisterTimelineFactory("ManicTime/ExchangeCalendar", () => new ExchangeCalendarTimeline(timelineType, "ManicTime/ExchangeCalendar", "ManicTime/ExchangeCalendar", a => a.TimelineType.GetDefaultDisplayName()));
            timelineTypeRegistry.RegisterTimelineEntityFactory<SingleGroupActivity>("ManicTime/ExchangeCalendar", () => new SingleGroupActivity());
            timelineTypeRegistry.RegisterTimeline(timelineType);
            // The source type also carries a translated label, a help topic, an icon path and a
            // translated help description, each read through a lambda when needed.
            sourceTypeRegistry.RegisterSourceType(new SourceType("ManicTime/ExchangeCalendar", () => translator.GetTranslation("ManicTime.Plugin.ExchangeCalendar.Description"), 7).WithHelpTopic(WebTopics.HelpAddExchangeTimeline).WithIcon32Path("ClientPlugins;component/images/Exchange.ico").WithGetDescription(() => translator.GetTranslation("ManicTime.Plugin.ExchangeCalendar.HelpDescription")));
            sourceTypeRegistry.RegisterDayViewLoader("ManicTime/ExchangeCalendar", loader);
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory("ManicTime/ExchangeCalendar", createAddExchangeCalendarSourceTimelineViewModel);
            sourceTypeRegistry.RegisterActivityFetcher("ManicTime/ExchangeCalendar", exchangeCalendarActivityFetcher);
        }
    }

    public class ExchangeCalendarPluginServiceConfigurator : IServiceConfigurator
    {
        /// <summary>
        /// Only the add-timeline view model is transient, so each resolution yields a fresh
        /// instance; every other registered service is a singleton shared across the application.
        /// </summary>
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddSingleton<Office365Authentication>();
            services.AddSingleton<Office365Credentials>();
            services.AddSingleton<Office365CalendarService>();
            services.AddTransient<AddExchangeCalendarSourceTimelineViewModel>();
            services.AddSingleton<ExchangeCalendarDayViewLoader>();
            services.AddSingleton<ExchangeCalendarActivityFetcher>();
        }
    }
}
