/*
 * Gets a Microsoft identity access token through MSAL, either by interactive sign-in or silently
 * from a previously saved token cache, and writes the result into a shared Office365Credentials
 * instance. The serializedTokenCache field carries the cache bytes through the whole cycle.
 * RefreshTokenSilentlyAsync seeds it from the credentials, and LoadTokenCache hands it to MSAL
 * before cache access. CacheTokenCache captures the updated cache after access, and
 * SetGlobalCredentials stores it back. Interactive sign-in runs when the caller asks for it or
 * when the silent attempt reports that UI is required.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.Logging;
using Microsoft.Identity.Client;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public class Office365Authentication {
    private readonly Office365Credentials globalOffice365Credentials;
    /// <summary>
    /// Cache bytes passed between the MSAL callbacks and the credentials; null means there is
    /// nothing to restore.
    /// </summary>
    private byte[] serializedTokenCache;
    private const string SerializedTokenCacheFormat = "MsalV3";
    public Office365Authentication(Office365Credentials globalCredentials) {
        globalOffice365Credentials = globalCredentials;
    }

    public async Task AuthenticateAsync() {
        IPublicClientApplication publicClientApp = PublicClientApplicationBuilder
            .Create(PluginConstants.MicrosoftAppId)
            .WithRedirectUri(PluginConstants.MicrosoftAppRedirectUri)
            .Build();
        // The after-access hook is what fills serializedTokenCache during the interactive call;
        // without it the credentials would receive whatever bytes the field held before.
        publicClientApp.UserTokenCache.SetAfterAccess(CacheTokenCache);
        AuthenticationResult authResult = await publicClientApp.AcquireTokenInteractive(new[] {PluginConstants.MicrosoftAppScope})
            .ExecuteAsync();

        globalOffice365Credentials.SetGlobalCredentials(
            authResult,
            serializedTokenCache,
            SerializedTokenCacheFormat
        );
    }

    public async Task RefreshTokenSilentlyAsync(bool shouldAuthenticate) {
        IPublicClientApplication publicClientApp = null;
        try {
            // Seeded before either branch so that LoadTokenCache can deserialize the saved cache.
            serializedTokenCache = globalOffice365Credentials.SerializedTokenCache;
            if (shouldAuthenticate) {
                await AuthenticateAsync().ConfigureAwait(false);
                return;
            }

            publicClientApp = PublicClientApplicationBuilder
                .Create(PluginConstants.MicrosoftAppId)
                .WithRedirectUri(PluginConstants.MicrosoftAppRedirectUri)
                .Build();
            // Registered before GetAccountsAsync so that the account list comes from the restored
            // cache.
            publicClientApp.UserTokenCache.SetBeforeAccess(LoadTokenCache);
            var accounts = await publicClientApp.GetAccountsAsync().ConfigureAwait(false);

            publicClientApp.UserTokenCache.SetAfterAccess(CacheTokenCache);
            // When the restored cache holds no account, FirstOrDefault passes null and the silent
            // request fails into the catch below.
            var authResult = await publicClientApp
                .AcquireTokenSilent(new[] {PluginConstants.MicrosoftAppScope}, accounts.FirstOrDefault())
                .ExecuteAsync();

            globalOffice365Credentials.SetGlobalCredentials(
                authResult,
                serializedTokenCache,
                SerializedTokenCacheFormat
            );
        } catch (Exception exception) {
            // Only a UI-required failure falls back to interactive sign-in; any other error is
            // logged and the credentials keep their previous values.
            if (exception is MsalUiRequiredException)
                await AuthenticateAsync().ConfigureAwait(false);
            else
                ApplicationLog.WriteError(exception);
        }
    }

    private void LoadTokenCache(TokenCacheNotificationArgs a) {
        if (serializedTokenCache != null) {
            try {
                // Tries the MSAL V3 layout first and then the ADAL V3 layout; if both fail, both
                // errors are logged and no exception leaves the callback.
                a.TokenCache.DeserializeMsalV3(serializedTokenCache);
            } catch (Exception exception) {
                ApplicationLog.WriteError(exception);
                try {
                    a.TokenCache.DeserializeAdalV3(serializedTokenCache);
                } catch (Exception exception2) {
                    ApplicationLog.WriteError(exception2);
                }
            }
        }
    }

    private void CacheTokenCache(TokenCacheNotificationArgs a) {
        // Bytes are replaced only when MSAL reports a change, so a read-only access keeps the
        // loaded cache.
        if (a.HasStateChanged)
            serializedTokenCache = a.TokenCache.SerializeMsalV3();
    }
}
