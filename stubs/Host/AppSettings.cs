// Stand-in for the host program's global settings: key/value settings read through snapshots;
// subscribers hear of every change.
using Newtonsoft.Json.Linq;

namespace Finkit.ManicTime.Shared.AppSettings
{
    public interface IGlobalAppSettingsSnapshot
    {
        T Get<T>(string key);
    }

    public class GlobalAppSettings
    {
        private readonly List<Action<IGlobalAppSettingsSnapshot>> _subscribers = new();
        private Snapshot _current = new(new Dictionary<string, JToken>());

        public IGlobalAppSettingsSnapshot GetSnapshot(object owner = null, bool forceRefresh = false) => _current;

        public void Set(string key, JToken value)
        {
            Action<IGlobalAppSettingsSnapshot>[] subscribers;
            lock (_subscribers)
            {
                _current = new Snapshot(new Dictionary<string, JToken>(_current.Values) { [key] = value });
                subscribers = _subscribers.ToArray();
            }
            foreach (var subscriber in subscribers)
                subscriber(_current);
        }

        /// <summary>Calls back on every change; an exception of the callback is logged, not thrown.
        /// Disposing the result ends the subscription.</summary>
        public IDisposable SafeSubscribe<T>(Action<T> callback) where T : IGlobalAppSettingsSnapshot
        {
            Action<IGlobalAppSettingsSnapshot> subscriber = snapshot =>
            {
                try
                {
                    callback((T)snapshot);
                }
                catch (Exception ex)
                {
                    Logging.ApplicationLog.WriteError(ex);
                }
            };
            lock (_subscribers)
                _subscribers.Add(subscriber);
            return new Subscription(() => { lock (_subscribers) _subscribers.Remove(subscriber); });
        }

        private class Snapshot(Dictionary<string, JToken> values) : IGlobalAppSettingsSnapshot
        {
            public Dictionary<string, JToken> Values { get; } = values;

            public T Get<T>(string key) => Values.TryGetValue(key, out var value) ? value.ToObject<T>() : default;
        }

        private class Subscription(Action dispose) : IDisposable
        {
            public void Dispose() => dispose();
        }
    }

    public static class GlobalAppSettingsSnapshotExtensions
    {
        public const string DataDirKey = "DataDir";

        public static string DataDir(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<string>(DataDirKey);
    }
}
