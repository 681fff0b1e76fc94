using Microsoft.Extensions.DependencyInjection;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace ManicTime.Client.Plugins.Brave
{
    public class BravePluginServiceConfigurator : IServiceConfigurator
    {
        public void ConfigureServices(IServiceCollection services)
        {
            // Several retrievers and status providers are registered under the same interfaces;
            // each declines versions it does not handle by returning null.
            services.AddSingleton<IDocumentRetreiver, Brave88UrlRetreiver>();
            services.AddSingleton<IApplicationStatusProvider, global::Plugins.Brave.Brave70ApplicationStatusProvider>();
            services.AddSingleton<IDocumentRetreiver, global::Plugins.Brave.Brave89UrlRetreiver>();
            services.AddSingleton<IDocumentRetreiver, global::Plugins.Brave.Brave92UrlRetreiver>();
            // This provider registers alongside the other status provider rather than replacing
            // it.
            services.AddSingleton<IApplicationStatusProvider, BraveApplicationStatusProvider>();
        }
    }
}
