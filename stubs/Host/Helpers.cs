// Stand-in for the host program's small helpers: days and day-start shifting, colours, the
// thread pool, the clock, translations and JSON settings.
using System.Globalization;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Logging;

namespace Finkit.ManicTime.Shared.DayStartShifting
{
    /// <summary>How far after midnight a day starts.</summary>
    public readonly struct DayStartShift(TimeSpan shift)
    {
        private readonly TimeSpan _shift = shift;

        public static implicit operator TimeSpan(DayStartShift dayStartShift) => dayStartShift._shift;
    }

    public static class DayStartShiftingExtensions
    {
        public static DateTime AsStartDateTime(this int day, TimeSpan dayStartShift) =>
            new DateTime(day * TimeSpan.TicksPerDay) + dayStartShift;

        public static DateTime GetShiftedTime(this DateTime time, TimeSpan dayStartShift) => time - dayStartShift;

        /// <summary>A time as the day view compares it: in local time.</summary>
        public static DateTime FromUnshiftedDateTime(this DateTime time) => time.Kind == DateTimeKind.Utc ? time.ToLocalTime() : time;
    }
}

namespace Finkit.ManicTime.Shared.AppSettings
{
    public static class DayStartShiftSettings
    {
        public const string DayStartShiftKey = "DayStartShift";

        public static DayStartShift GetDayStartShift(this IGlobalAppSettingsSnapshot snapshot) =>
            new(snapshot.Get<TimeSpan?>(DayStartShiftKey) ?? TimeSpan.Zero);
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class DayHelper
    {
        /// <summary>The day number of the time's date: consecutive days are consecutive numbers.</summary>
        public static int ToTimestamp(this DateTime time) => (int)(time.Date.Ticks / TimeSpan.TicksPerDay);
    }

    public static class ColorHelper
    {
        public static int RgbValuesToColor(int red, int green, int blue) => (red << 16) | (green << 8) | blue;

        /// <summary>"#RRGGBB" as an RGB number.</summary>
        public static int ToRgb(this string color) => int.Parse(color.TrimStart('#'), NumberStyles.HexNumber) & 0xFFFFFF;

        /// <summary>"#RRGGBB" (opaque) or "#AARRGGBB" as an ARGB number.</summary>
        public static int ToArgb(this string color)
        {
            var hex = color.TrimStart('#');
            return (int)uint.Parse(hex.Length == 6 ? "FF" + hex : hex, NumberStyles.HexNumber);
        }
    }

    public static class EnumerableExtensions
    {
        public static void Each<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }

    public static class ThreadHelper
    {
        /// <summary>Runs the work on the thread pool; what escapes it is logged.</summary>
        public static void QueueUserWorkItem(Action work) => ThreadPool.QueueUserWorkItem(_ =>
        {
            try
            {
                work();
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
            }
        });
    }

    public static class SharedDateTimeHelper
    {
        public static string FormatIso8601(DateTimeOffset time) => time.ToString("o", CultureInfo.InvariantCulture);
    }
}

namespace Finkit.ManicTime.Shared.Json
{
    public static class JsonSettings
    {
        public static readonly Newtonsoft.Json.JsonSerializerSettings Default = new();
    }
}

namespace Finkit.ManicTime.Common
{
    public static class Clock
    {
        public static DateTime Now() => DateTime.Now;
    }

    public interface ITranslator
    {
        string GetTranslation(string key);
    }

    /// <summary>Translations return their key.</summary>
    public class Translator : ITranslator
    {
        public string GetTranslation(string key) => key;
    }
}

namespace Finkit.ManicTime.Common.Localization
{
    public class Translation
    {
        public static Translation Current { get; } = new();

        public string this[string key] => key;
    }
}

namespace Finkit.ManicTime.Common.Servers.Repositories
{
    /// <summary>A host service the calendar plug-ins are handed; they use none of its members.</summary>
    public interface IPE
    {
    }

    public class PE : IPE
    {
    }
}
