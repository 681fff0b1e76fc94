using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Plugins.BluebeamRevu;

public class BluebeamRevuPluginServiceConfigurator : IServiceConfigurator
{
    public void ConfigureServices(IServiceCollection services)
    {
        // Registered as a singleton so the per-version document caches in the retriever persist
        // between lookups instead of being reloaded each time.
        services.AddSingleton<IDocumentRetreiver, BluebeamRevuRetriever>();
    }
}
