/*
 * Exchange calendar timeline whose typed properties are stored in the base Properties dictionary,
 * each under a key equal to its property name. Each getter reads its value through
 * GetPropertyValueOrDefault, and each setter overwrites the dictionary entry. The importer treats
 * a non-null AccessToken as the sign of token authentication. It reads the legacy Password and
 * Email directly by key, since no accessor for them is defined here.
 */
using System;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarTimeline : Timeline
    {
        public int Color
        {
            get => GetPropertyValueOrDefault<int>("Color");
            set => Properties["Color"] = value;
        }

        // OAuth2 token related
        public string AccessToken
        {
            get => GetPropertyValueOrDefault<string>("AccessToken");
            set => Properties["AccessToken"] = value;
        }

        /// <summary>
        /// The token cache is kept as an int array, with its format recorded separately in
        /// SerializedTokenCacheFormat.
        /// </summary>
        public int[] SerializedTokenCache
        {
            get => GetPropertyValueOrDefault<int[]>("SerializedTokenCache");
            set => Properties["SerializedTokenCache"] = value;
        }

        /// <summary>
        /// The expiry is kept as a string rather than a DateTime, so callers must parse it
        /// themselves.
        /// </summary>
        public string ValidUntilUtc
        {
            get => GetPropertyValueOrDefault<string>("ValidUntilUtc");
            set => Properties["ValidUntilUtc"] = value;
        }

        public string SerializedTokenCacheFormat
        {
            get => GetPropertyValueOrDefault<string>("SerializedTokenCacheFormat");
            set => Properties["SerializedTokenCacheFormat"] = value;
        }

        public string ExchangeCalendarId
        {
            get => GetPropertyValueOrDefault<string>("ExchangeCalendarId");
            set => Properties["ExchangeCalendarId"] = value;
        }

        /// <summary>
        /// Adds no logic of its own and passes every argument to the base Timeline constructor.
        /// </summary>
        public ExchangeCalendarTimeline(
            TimelineType timelineType,
            string typeName,
            string genericTypeName,
            Func<Timeline, string> getDefaultDisplayName)
            : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }
    }
}
