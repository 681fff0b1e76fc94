using System.Globalization;
using System.Reflection;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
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
    public TimelineRegistry Timelines { get; } = new();

    public static PluginHost Start(string contentDir)
    {
        var host = new PluginHost();
        Directory.CreateDirectory(contentDir);
        var context = new PluginContext { ContentDir = contentDir, AssemblyDir = AppContext.BaseDirectory };
        host.Settings.Set(GlobalAppSettingsSnapshotExtensions.DataDirKey, contentDir);
        var services = new ServiceCollection();
        services.AddSingleton(context);
        services.AddSingleton(host.Settings);
        services.AddLogging(builder => builder.AddProvider(new ApplicationLogLoggerProvider()));
        services.AddSingleton<ITimelineTypeRegistry>(host.Timelines);
        services.AddSingleton<ISourceTypeRegistry>(host.Timelines);
        services.AddSingleton<ITimelineFactory>(host.Timelines);
        services.AddSingleton<ITimelineEntityFactory>(host.Timelines);
        services.AddSingleton<ITranslator, Translator>();
        services.AddSingleton<IPE, PE>();
        services.AddSingleton<TimelinesMessageClient>();

        var types = Directory.GetFiles(context.AssemblyDir, "*Plugins*.dll").Order()
            .SelectMany(path => LoadableTypes(Assembly.Load(AssemblyName.GetAssemblyName(path))))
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
        // A stable order: by call order, then as registered.
        var ordered = host.Retrievers.OrderBy(CallOrder).ToList();
        host.Retrievers.Clear();
        host.Retrievers.AddRange(ordered);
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
            case "day" when words.Length >= 3:
                Day(words, output);
                break;
            case "search" when words.Length >= 4:
                Search(words, output);
                break;
            case "setting" when line.Contains('='):
                var setting = line.TrimStart()["setting".Length..].Split('=', 2);
                Settings.Set(setting[0].Trim(), JToken.Parse(setting[1]));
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

    /// <summary>A new timeline of the type from its registered factory, with the PROPERTY=JSON
    /// words from <paramref name="first"/> on: a member of the timeline by that name, else an entry
    /// of its property bag.</summary>
    private Timeline CreateTimeline(string type, string[] words, int first)
    {
        var timeline = Timelines.Create(type, type);
        foreach (var property in words.Skip(first).Select(word => word.Split('=', 2)))
        {
            var value = JToken.Parse(property[1]);
            var member = timeline.GetType().GetProperty(property[0]);
            if (member?.CanWrite == true)
                member.SetValue(timeline, value.ToObject(member.PropertyType));
            else
                timeline.Properties[property[0]] = value is JValue plain ? plain.Value : value;
        }
        return timeline;
    }

    private static DateTime ParseDay(string day) => DateTime.ParseExact(day, "yyyy-MM-dd", CultureInfo.InvariantCulture);

    private static void Print(IEnumerable<Activity> activities, TextWriter output)
    {
        foreach (var activity in activities)
            output.WriteLine($"activity: {activity.StartTime:yyyy-MM-dd HH:mm} | {activity.EndTime:yyyy-MM-dd HH:mm} | {activity.Group?.DisplayName} | {activity.DisplayName}");
    }

    /// <summary>Asks the type's day view loader for the timeline's day from <paramref name="from"/>;
    /// the task ends with the loader's callback.</summary>
    public Task<(DayViewLoadResult Result, Exception Error)> LoadDay(string type, Timeline timeline, DateTime from)
    {
        var answered = new TaskCompletionSource<(DayViewLoadResult Result, Exception Error)>();
        Timelines.DayViewLoaders[type].BeginLoad(new Dictionary<Timeline, object> { [timeline] = null }, from, from.AddDays(1),
            (results, error) => answered.TrySetResult((results[timeline], error)));
        return answered.Task;
    }

    private void Day(string[] words, TextWriter output)
    {
        try
        {
            var timeline = CreateTimeline(words[1], words, 3);
            var from = ParseDay(words[2]).ToTimestamp().AsStartDateTime(Settings.GetSnapshot().GetDayStartShift());
            var answered = LoadDay(words[1], timeline, from);
            if (!answered.Wait(TimeSpan.FromSeconds(10)))
                output.WriteLine("error: the day view gave no answer");
            else if (answered.Result.Error != null)
                output.WriteLine($"error: {answered.Result.Error.GetBaseException().Message}");
            else if (answered.Result.Result == null)
                output.WriteLine("error: no result");
            else
                Print(answered.Result.Result.Activities, output);
        }
        catch (Exception ex)
        {
            output.WriteLine($"error: {ex.GetBaseException().Message}");
        }
    }

    private void Search(string[] words, TextWriter output)
    {
        try
        {
            var timeline = CreateTimeline(words[1], words, 4);
            Print(Timelines.ActivityFetchers[words[1]].Enumerate(timeline, ParseDay(words[2]).ToTimestamp(), ParseDay(words[3]).ToTimestamp(), null, false), output);
        }
        catch (Exception ex)
        {
            output.WriteLine($"error: {ex.GetBaseException().Message}");
        }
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

    /// <summary>The assembly's types but those that cannot be loaded here (WPF views).</summary>
    private static IEnumerable<Type> LoadableTypes(Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException ex)
        {
            return ex.Types.Where(type => type != null);
        }
    }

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
