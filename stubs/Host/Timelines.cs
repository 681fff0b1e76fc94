// Stand-in for the host program's timeline types: timelines with a property bag, their entities,
// and one registry that serves as the timeline type registry, the source type registry and the
// timeline and entity factories.
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Newtonsoft.Json.Linq;

namespace Finkit.ManicTime.Plugins.Timelines
{
    public class TimelineType
    {
        private readonly Func<string> _getName;

        public TimelineType(object spec, string typeName, Func<string> getName)
        {
            Spec = spec;
            TypeName = typeName;
            _getName = getName;
        }

        public object Spec { get; }
        public string TypeName { get; }
        public bool AllowMultipleInstances { get; private set; }

        public TimelineType WithAllowMultipleInstances()
        {
            AllowMultipleInstances = true;
            return this;
        }

        public string GetDefaultDisplayName() => _getName();
    }

    public class Timeline
    {
        public Timeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
        {
            TimelineType = timelineType;
            TypeName = typeName;
            GenericTypeName = genericTypeName;
        }

        public TimelineType TimelineType { get; }
        public string TypeName { get; }
        public string GenericTypeName { get; }
        public Dictionary<string, object> Properties { get; } = new();
        public string DisplayName { get; set; }
        public TimeSpan UpdateInterval { get; set; }
        public string TimelineKey { get; set; }
        public string SourceTypeName { get; set; }
        public string SourceAddress { get; set; }
        public bool CanSync { get; set; } = true;
        public long Timestamp { get; set; }

        /// <summary>The property converted to T (a value read from JSON is converted as JSON);
        /// default when it is not set.</summary>
        public T GetPropertyValueOrDefault<T>(string key) =>
            !Properties.TryGetValue(key, out var value) || value == null ? default
            : value is T typed ? typed
            : JToken.FromObject(value).ToObject<T>();
    }

    public interface ITimelineTypeRegistry
    {
        void RegisterTimelineFactory<T>(string typeName, Func<T> factory) where T : Timeline;
        void RegisterTimelineEntityFactory<T>(string typeName, Func<T> factory);
        void RegisterTimeline(TimelineType timelineType);
    }

    public interface ITimelineEntityFactory
    {
        T Create<T>(Timeline timeline) where T : new();
    }
}

namespace Finkit.ManicTime.Common
{
    public interface ITimelineFactory
    {
        Timeline Create(string typeName, string genericTypeName);
    }
}

namespace Finkit.ManicTime.Plugins.Groups
{
    public class Group
    {
        public string SourceId { get; set; }
        public string DisplayName { get; set; }
        public string DisplayKey { get; set; }
        public int Color { get; set; }
    }
}

namespace Finkit.ManicTime.Plugins.Folders
{
    public class Folder
    {
    }
}

namespace Finkit.ManicTime.Plugins.Activities
{
    public class Activity
    {
        public string SourceId { get; set; }
        public string DisplayName { get; set; }
        public Group Group { get; set; }
        public string AdditionalData { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool IsActive { get; set; }
    }

    /// <summary>An activity of a timeline whose activities all sit in one group.</summary>
    public class SingleGroupActivity : Activity
    {
    }
}

namespace Finkit.ManicTime.Plugins
{
    public static class TimelineEntityExtensions
    {
        public static Group Initialize(this Group group, string title)
        {
            group.DisplayName = title;
            group.DisplayKey = title;
            group.SourceId = title;
            return group;
        }

        public static Activity Initialize(this Activity activity, Func<Group> group, DateTime startTime, DateTime endTime, string title)
        {
            activity.Group = group();
            activity.StartTime = startTime;
            activity.EndTime = endTime;
            activity.DisplayName = title;
            activity.IsActive = true;
            return activity;
        }

        /// <summary>A time without a kind is taken as local; any other is given in local time.</summary>
        public static DateTime EnsureTimezoneInfo(this DateTime time) =>
            time.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(time, DateTimeKind.Local) : time.ToLocalTime();
    }
}

namespace Finkit.ManicTime.Client.Views.DayView
{
    public class DayViewLoadResult
    {
        public DayViewLoadResult(Activity[] activities, Finkit.ManicTime.Plugins.Folders.Folder[] folders, object timestamp)
        {
            Activities = activities;
            Folders = folders;
            Timestamp = timestamp;
        }

        public Activity[] Activities { get; }
        public Finkit.ManicTime.Plugins.Folders.Folder[] Folders { get; }
        public object Timestamp { get; }
    }

    public interface IDayViewLoader
    {
        void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete);
    }
}

namespace Finkit.ManicTime.Client.Plugins
{
    public interface IActivityFetcher
    {
        IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData);
    }

    public class SourceType
    {
        private readonly Func<string> _getName;

        public SourceType(string typeName, Func<string> getName, int order)
        {
            TypeName = typeName;
            _getName = getName;
            Order = order;
        }

        public string TypeName { get; }
        public int Order { get; }
        public string HelpTopic { get; private set; }
        public string Icon32Path { get; private set; }
        public Func<string> GetDescription { get; private set; }
        public string Name => _getName();

        public SourceType WithHelpTopic(string helpTopic)
        {
            HelpTopic = helpTopic;
            return this;
        }

        public SourceType WithIcon32Path(string icon32Path)
        {
            Icon32Path = icon32Path;
            return this;
        }

        public SourceType WithGetDescription(Func<string> getDescription)
        {
            GetDescription = getDescription;
            return this;
        }
    }

    public interface ISourceTypeRegistry
    {
        void RegisterSourceType(SourceType sourceType);
        void RegisterDayViewLoader(string sourceTypeName, IDayViewLoader loader);
        void RegisterAddTimelineViewModelFactory<T>(string sourceTypeName, Func<T> factory);
        void RegisterActivityFetcher(string sourceTypeName, IActivityFetcher fetcher);
    }

    /// <summary>
    /// The one registry: what the plug-ins register, by type name, and the factories built on it.
    /// </summary>
    public class TimelineRegistry : ITimelineTypeRegistry, ISourceTypeRegistry, ITimelineFactory, ITimelineEntityFactory
    {
        public Dictionary<string, Func<Timeline>> TimelineFactories { get; } = new();
        public Dictionary<string, Func<object>> EntityFactories { get; } = new();
        public Dictionary<string, TimelineType> TimelineTypes { get; } = new();
        public Dictionary<string, SourceType> SourceTypes { get; } = new();
        public Dictionary<string, IDayViewLoader> DayViewLoaders { get; } = new();
        public Dictionary<string, Func<object>> AddTimelineViewModelFactories { get; } = new();
        public Dictionary<string, IActivityFetcher> ActivityFetchers { get; } = new();

        public void RegisterTimelineFactory<T>(string typeName, Func<T> factory) where T : Timeline => TimelineFactories[typeName] = factory;

        public void RegisterTimelineEntityFactory<T>(string typeName, Func<T> factory) => EntityFactories[typeName] = () => factory();

        public void RegisterTimeline(TimelineType timelineType) => TimelineTypes[timelineType.TypeName] = timelineType;

        public void RegisterSourceType(SourceType sourceType) => SourceTypes[sourceType.TypeName] = sourceType;

        public void RegisterDayViewLoader(string sourceTypeName, IDayViewLoader loader) => DayViewLoaders[sourceTypeName] = loader;

        public void RegisterAddTimelineViewModelFactory<T>(string sourceTypeName, Func<T> factory) =>
            AddTimelineViewModelFactories[sourceTypeName] = () => factory();

        public void RegisterActivityFetcher(string sourceTypeName, IActivityFetcher fetcher) => ActivityFetchers[sourceTypeName] = fetcher;

        public Timeline Create(string typeName, string genericTypeName) =>
            TimelineFactories.TryGetValue(typeName, out var factory)
                ? factory()
                : throw new KeyNotFoundException($"No timeline type '{typeName}' is registered.");

        public T Create<T>(Timeline timeline) where T : new() =>
            EntityFactories.TryGetValue(timeline.TypeName, out var factory) && factory() is T entity ? entity : new T();
    }
}

namespace Finkit.ManicTime.Client.Timelines.Messaging
{
    public class SaveTimelineResult
    {
        public long Timestamp { get; init; }
    }

    /// <summary>The host's timeline store: a saved timeline gets the next timestamp.</summary>
    public class TimelinesMessageClient
    {
        public Task<SaveTimelineResult> SaveTimeline(Timeline timeline, CancellationToken cancellationToken) =>
            Task.FromResult(new SaveTimelineResult { Timestamp = timeline.Timestamp + 1 });
    }
}
