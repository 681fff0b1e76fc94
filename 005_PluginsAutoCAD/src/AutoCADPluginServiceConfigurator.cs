/*
 * Registers AutoCADRetriever as a singleton IDocumentRetreiver, so one instance and its document
 * cache last for the container's lifetime.
 */
using ManicTime;

using Microsoft.Extensions.DependencyInjection;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.AutoCAD;

public class AutoCADPluginServiceConfigurator : IServiceConfigurator
{
    public void ConfigureServices(IServiceCollection services)
    {
        services.AddSingleton<IDocumentRetreiver, AutoCADRetriever>();
    }
}
