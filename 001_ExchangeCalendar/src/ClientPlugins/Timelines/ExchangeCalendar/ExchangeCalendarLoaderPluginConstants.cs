/*
 * Holds the source type and timeline type names, which are the same string.
 */
namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarLoaderPluginConstants
    {
        public const string SourceTypeName = "ManicTime/ExchangeCalendar";
        public const string TimelineTypeName = "ManicTime/ExchangeCalendar";
    }
}
