/*
 * Registers the plugin's retrievers as singletons. It builds one jump-list retriever and passes it
 * to the custom title retriever, so that retriever and the plugin constructor use the same
 * instance.
 */
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Plugins.CustomTitle;

public class CustomTitlePluginServiceConfigurator : IServiceConfigurator
{
    #region Fields

    private readonly PluginContext _pluginContext;

    #endregion

    #region Constructors

    public CustomTitlePluginServiceConfigurator(PluginContext pluginContext)
    {
        _pluginContext = pluginContext;
    }

    #endregion

    #region Methods

    public void ConfigureServices(IServiceCollection services)
    {
        var retriever = new JumpListRecentFileRetriever();
        var documentRetreiver = new CustomTitleRetreiver(_pluginContext.AssemblyDir, _pluginContext.ContentDir,
            retriever);
        // One instance is registered under both the interface and its own type, so both resolve to
        // the same object.
        services.AddSingleton<IDocumentRetreiver>(documentRetreiver);
        services.AddSingleton(documentRetreiver);
        services.AddSingleton(retriever);
    }

    #endregion
}
