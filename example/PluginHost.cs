using System.Reflection;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace Example;

/// <summary>
/// Does the host program's part: runs every plug-in's service configurator, builds one service
/// provider, creates every [Plugin] class and asks what the plug-ins registered.
/// </summary>
public class PluginHost
{
    public IServiceProvider Services { get; private set; }
    public List<object> Plugins { get; } = new();
    public List<IDocumentRetreiver> Retrievers { get; } = new();
    public List<IApplicationStatusProvider> StatusProviders { get; } = new();
    public GlobalAppSettings Settings { get; } = new();

    public static PluginHost Start(string contentDir)
    {
        var host = new PluginHost();
        var context = new PluginContext { ContentDir = contentDir, AssemblyDir = AppContext.BaseDirectory };
        host.Settings.Set(GlobalAppSettingsSnapshotExtensions.DataDirKey, contentDir);
        var services = new ServiceCollection();
        services.AddSingleton(context);
        services.AddSingleton(host.Settings);
        services.AddLogging(builder => builder.AddProvider(new ApplicationLogLoggerProvider()));

        var types = Directory.GetFiles(context.AssemblyDir, "*Plugins*.dll").Order()
            .SelectMany(path => Assembly.Load(AssemblyName.GetAssemblyName(path)).GetTypes())
            .Where(type => type.IsClass && !type.IsAbstract)
            .ToList();
        foreach (var type in types.Where(typeof(IServiceConfigurator).IsAssignableFrom))
            Report(type, () => ((IServiceConfigurator)Activator.CreateInstance(type,
                type.GetConstructors()[0].GetParameters().Select(_ => (object)context).ToArray()))
                .ConfigureServices(services));

        var provider = services.BuildServiceProvider();
        host.Services = provider;
        foreach (var type in types.Where(type => type.GetCustomAttribute<PluginAttribute>() != null))
            Report(type, () => host.Plugins.Add(Create(provider, type)));
        foreach (var descriptor in services)
        {
            if (descriptor.ServiceType == typeof(IDocumentRetreiver))
                Report(descriptor.ImplementationType, () => host.Retrievers.Add((IDocumentRetreiver)Resolve(provider, descriptor)));
            if (descriptor.ServiceType == typeof(IApplicationStatusProvider))
                Report(descriptor.ImplementationType, () => host.StatusProviders.Add((IApplicationStatusProvider)Resolve(provider, descriptor)));
        }
        host.Retrievers.Sort((a, b) => CallOrder(a).CompareTo(CallOrder(b)));
        return host;
    }

    public void Execute(string line, TextWriter output)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return;
        switch (words[0])
        {
            case "window" when words.Length >= 5:
                Window(line.Split(' ', 6), output);
                break;
            case "setting" when words.Length == 2 && words[1].Contains('='):
                var setting = words[1].Split('=', 2);
                Settings.Set(setting[0], JToken.Parse(setting[1]));
                break;
            default:
                output.WriteLine($"error: unknown command '{line}'");
                break;
        }
    }

    private void Window(string[] words, TextWriter output)
    {
        var application = new ApplicationInfo
        {
            ProcessName = words[1],
            ProductMajorPart = int.Parse(words[2].Split('.')[0]),
            ProcessId = int.Parse(words[3]),
            WindowHandle = new IntPtr(long.Parse(words[4])),
            WindowTitle = words.Length > 5 ? words[5] : "",
        };
        DocumentInfo document = null;
        foreach (var retriever in Retrievers.TakeWhile(_ => document == null))
            Report(retriever.GetType(), () => document = retriever.GetDocument(application));
        output.WriteLine(document == null
            ? "document: none"
            : $"document: {document.DocumentGroupName} | {document.DocumentName} | {document.DocumentType}");

        var process = new ActiveProcess
        {
            ProcessName = application.ProcessName,
            ProcessId = application.ProcessId,
            ProductMajorPart = application.ProductMajorPart,
        };
        foreach (var statusProvider in StatusProviders)
            Report(statusProvider.GetType(), () =>
            {
                var status = statusProvider.GetApplicationStatus(process, application.WindowHandle);
                if (status != null)
                    output.WriteLine($"status: {status}");
            });
    }

    private static object Resolve(IServiceProvider provider, ServiceDescriptor descriptor) =>
        descriptor.ImplementationInstance
        ?? descriptor.ImplementationFactory?.Invoke(provider)
        ?? Create(provider, descriptor.ImplementationType);

    /// <summary>Creates the type through its constructor; a Func&lt;T&gt; parameter gets a factory
    /// that resolves T from the provider.</summary>
    private static object Create(IServiceProvider provider, Type type)
    {
        var arguments = type.GetConstructors()[0].GetParameters().Select(parameter =>
            parameter.ParameterType.IsGenericType && parameter.ParameterType.GetGenericTypeDefinition() == typeof(Func<>)
                ? typeof(PluginHost).GetMethod(nameof(Factory), BindingFlags.NonPublic | BindingFlags.Static)!
                    .MakeGenericMethod(parameter.ParameterType.GetGenericArguments()[0]).Invoke(null, [provider])
                : provider.GetRequiredService(parameter.ParameterType));
        return Activator.CreateInstance(type, arguments.ToArray());
    }

    private static Func<T> Factory<T>(IServiceProvider provider) => provider.GetRequiredService<T>;

    private static int CallOrder(object retriever) =>
        retriever.GetType().GetCustomAttribute<DocumentRetreiverAttribute>()?.CallOrder ?? 0;

    private static void Report(Type type, Action action)
    {
        try
        {
            action();
        }
        catch (Exception ex)
        {
            var cause = ex.GetBaseException();
            Console.Error.WriteLine($"error: {type?.Name}: {cause.GetType().Name}: {cause.Message}");
        }
    }
}
