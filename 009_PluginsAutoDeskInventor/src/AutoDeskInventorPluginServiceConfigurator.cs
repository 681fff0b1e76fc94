/*
 * Registers InventorRetriever as the singleton IDocumentRetreiver, so one instance and its
 * window-title cache serve every lookup.
 */
using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Plugins.AutoDeskInventor;

public class AutoDeskInventorPluginServiceConfigurator : IServiceConfigurator
{
    public void ConfigureServices(IServiceCollection services)
    {
        services.AddSingleton<IDocumentRetreiver, InventorRetriever>();
    }
}
