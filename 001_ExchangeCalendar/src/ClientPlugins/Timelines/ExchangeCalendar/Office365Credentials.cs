/*
 * Holds an access token, its UTC expiry, the account name and a serialized token cache with its
 * format name. The properties have private setters, so only the constructors and the two Set
 * methods change them. Values come either from an MSAL AuthenticationResult or from fields stored
 * on an ExchangeCalendarTimeline.
 */
using System;
using System.Linq;
using Microsoft.Identity.Client;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public class Office365Credentials {
    internal DateTimeOffset ExpiresOnUtc { get; private set; }
    internal string AccessToken { get; private set; }
    internal string Username { get; private set; }
    internal byte[] SerializedTokenCache { get; private set; }
    internal string SerializedTokenCacheFormat { get; private set; }

    public Office365Credentials(
        DateTimeOffset validUntilUtc,
        string accessToken,
        string email,
        byte[] serializedTokenCache
    ) {
        ExpiresOnUtc = validUntilUtc;
        AccessToken = accessToken;
        Username = email;
        SerializedTokenCache = serializedTokenCache;
    }

    public Office365Credentials() {
    }

    public void SetGlobalCredentials(
        AuthenticationResult authResult,
        byte[] serializedTokenCache,
        string serializedTokenCacheFormat
    ) {
        // Converted so that ExpiresOnUtc is in UTC whatever offset MSAL returned.
        ExpiresOnUtc = authResult.ExpiresOn.ToUniversalTime();
        AccessToken = authResult.AccessToken;
        SerializedTokenCacheFormat = serializedTokenCacheFormat;
        Username = authResult.Account.Username;
        SerializedTokenCache = serializedTokenCache;
    }

    public void SetGlobalCredentialsFromTimelineOptions(ExchangeCalendarTimeline timeline) {
        try {
            ExpiresOnUtc = DateTimeOffset.Parse(timeline.ValidUntilUtc);
        } catch (FormatException) {
            // An unparseable date becomes the earliest possible time, so a comparison with the
            // current time finds it in the past.
            ExpiresOnUtc = DateTimeOffset.MinValue;
        }

        // Username is not set from the timeline and keeps its current value.
        AccessToken = timeline.AccessToken;
        // Each element of the stored cache sequence is cast to one byte, in order.
        SerializedTokenCache = timeline.SerializedTokenCache.Select(a => (byte)a).ToArray();
        SerializedTokenCacheFormat = timeline.SerializedTokenCacheFormat;
    }
}
