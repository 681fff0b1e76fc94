// Stand-in for the host program's plug-in contract: what a plug-in assembly registers and is given.
using Microsoft.Extensions.DependencyInjection;

namespace ManicTime
{
    public interface IServiceConfigurator
    {
        void ConfigureServices(IServiceCollection services);
    }
}

namespace Finkit.ManicTime.Shared.Plugins
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
    }
}

namespace Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager
{
    public class PluginContext
    {
        public string ContentDir { get; set; }
        public string AssemblyDir { get; set; }
        public object Spec { get; set; }
    }
}
