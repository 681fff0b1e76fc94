// Stand-in for the host program's shared helpers: logging to standard error, an expiring LRU
// cache, and small string and URL helpers.
using System.Collections.ObjectModel;
using System.IO;

namespace Finkit.ManicTime.Shared.Logging
{
    public static class ApplicationLog
    {
        public static void WriteInfo(string message, params object[] args) =>
            Console.Error.WriteLine("info: " + (args.Length == 0 ? message : string.Format(message, args)));

        public static void WriteError(string message) => Console.Error.WriteLine($"error: {message}");

        public static void WriteError(Exception exception) => WriteError(exception.ToString());

        public static void WriteError(string message, Exception exception) => WriteError($"{message} {exception}");
    }
}

namespace Finkit.ManicTime.Shared
{
    public class ReadOnlyDictionary<TKey, TValue> : System.Collections.ObjectModel.ReadOnlyDictionary<TKey, TValue>
    {
        public ReadOnlyDictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary)
        {
        }

        public new static ReadOnlyDictionary<TKey, TValue> Empty { get; } = new(new Dictionary<TKey, TValue>());
    }

    /// <summary>Least recently used entries go first past the capacity (null: no bound); entries older
    /// than the time to live are not found.</summary>
    public class LruCache<TKey, TValue>
    {
        private readonly int? _capacity;
        private readonly TimeSpan? _timeToLive;
        private readonly LinkedList<(TKey Key, TValue Value, DateTime Added)> _order = new();
        private readonly Dictionary<TKey, LinkedListNode<(TKey Key, TValue Value, DateTime Added)>> _nodes = new();

        public LruCache(int? capacity, TimeSpan? timeToLive)
        {
            _capacity = capacity;
            _timeToLive = timeToLive;
        }

        public TValue this[TKey key]
        {
            set
            {
                lock (_nodes)
                {
                    Remove(key);
                    _nodes[key] = _order.AddFirst((key, value, DateTime.UtcNow));
                    if (_capacity != null && _nodes.Count > _capacity)
                        Remove(_order.Last.Value.Key);
                }
            }
        }

        public TValue GetValueOrDefault(TKey key)
        {
            if (key == null)
                return default;
            lock (_nodes)
            {
                if (!_nodes.TryGetValue(key, out var node))
                    return default;
                if (_timeToLive != null && DateTime.UtcNow - node.Value.Added > _timeToLive)
                {
                    Remove(key);
                    return default;
                }
                _order.Remove(node);
                _order.AddFirst(node);
                return node.Value.Value;
            }
        }

        private void Remove(TKey key)
        {
            if (_nodes.Remove(key, out var node))
                _order.Remove(node);
        }
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class StringExtensions
    {
        public static bool IsAnyOfIgnoringCase(this string value, params string[] values) =>
            values.Any(v => string.Equals(value, v, StringComparison.OrdinalIgnoreCase));
    }

    public static class DictionaryExtensions
    {
        public static Finkit.ManicTime.Shared.ReadOnlyDictionary<TKey, TValue> ToReadOnlyDictionary<T, TKey, TValue>(
            this IEnumerable<T> items, Func<T, TKey> key, Func<T, TValue> value) =>
            new(items.ToDictionary(key, value));
    }

    public static class UrlHelper
    {
        /// <summary>The URL in the text, with http:// put before one that names no scheme; null when
        /// there is none.</summary>
        public static Uri ExtractUrl(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            text = text.Trim();
            if (!text.Contains("://"))
                text = "http://" + text;
            return Uri.TryCreate(text, UriKind.Absolute, out var url) && url.Host.Length > 0 ? url : null;
        }
    }
}

namespace Finkit.ManicTime.Shared
{
    public static class IOHelper
    {
        /// <summary>Runs the action again, up to three times in all, while it fails with an
        /// IOException; the last failure is thrown.</summary>
        public static void PerformIOActionWithRetry(Action action)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch (IOException) when (attempt < 3)
                {
                    Thread.Sleep(50);
                }
            }
        }
    }
}

namespace Finkit.ManicTime.Shared.Logging
{
    using Microsoft.Extensions.Logging;

    /// <summary>Writes the plug-ins' ILogger messages through the application log.</summary>
    public class ApplicationLogLoggerProvider : ILoggerProvider
    {
        public ILogger CreateLogger(string categoryName) => new Logger(categoryName);

        public void Dispose()
        {
        }

        private class Logger(string category) : ILogger
        {
            public IDisposable BeginScope<TState>(TState state) where TState : notnull => null;

            public bool IsEnabled(LogLevel logLevel) => logLevel >= LogLevel.Information;

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception,
                Func<TState, Exception, string> formatter)
            {
                if (!IsEnabled(logLevel))
                    return;
                var message = $"{category}: {formatter(state, exception)}";
                if (logLevel >= LogLevel.Warning)
                    ApplicationLog.WriteError(exception == null ? message : $"{message} {exception.Message}");
                else
                    ApplicationLog.WriteInfo(message);
            }
        }
    }
}
