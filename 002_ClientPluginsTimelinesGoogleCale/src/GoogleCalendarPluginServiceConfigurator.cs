/*
 * Registers the Google Calendar plugin's services with dependency injection, using the plugin
 * context captured in the constructor. The service, loader, fetcher and importer are singletons
 * shared for the container's lifetime. The timeline wizard view model is transient, so each
 * request gets a new one.
 */
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Microsoft.Extensions.DependencyInjection;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarPluginServiceConfigurator : ManicTime.IServiceConfigurator
    {
        private readonly PluginContext _pluginContext;

        public GoogleCalendarPluginServiceConfigurator(PluginContext pluginContext)
        {
            _pluginContext = pluginContext;
        }

        public void ConfigureServices(IServiceCollection services)
        {
            // The service is built once here with the plugin's content directory, and that same
            // instance is returned to every consumer.
            services.AddSingleton(new GoogleCalendarService(_pluginContext.ContentDir));
            services.AddSingleton<GoogleCalendarDayViewLoader>();
            services.AddSingleton<GoogleCalendarActivityFetcher>();
            services.AddSingleton<GoogleCalendarImporter>();
            services.AddTransient<AddGoogleCalendarTimelineViewModel>();
        }
    }
}
