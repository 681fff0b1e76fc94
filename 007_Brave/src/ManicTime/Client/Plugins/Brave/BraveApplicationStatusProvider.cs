using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.Logging;
using System;
using System.Text.RegularExpressions;
using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.Win;
using UIAComWrapper;

namespace ManicTime.Client.Plugins.Brave
{
    [ApplicationStatusProvider(ApplicationStatusCacheOption = ApplicationStatusCacheOption.Application)]
    public class BraveApplicationStatusProvider : IApplicationStatusProvider
    {
        private readonly BraveUserProfileAutomation _braveProfileProvider;
        private readonly ILogger<BraveApplicationStatusProvider> _logger;

        public BraveApplicationStatusProvider(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger<BraveApplicationStatusProvider>();
            _braveProfileProvider = new BraveUserProfileAutomation(loggerFactory);
        }

        private bool IsSuspended(IntPtr windowHandle)
        {
            AutomationElement window = AutomationElement.FromHandle(windowHandle);
            // An untitled or unreachable window counts as not suspended.
            if (window == null || string.IsNullOrEmpty(window.Current.Name))
                return false;

            try
            {
                // Any automation error is logged and the window is treated as not suspended.
                return IsSuspended(windowHandle, window.Current.Name);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to get status");
            }

            return false;
        }

        public ApplicationStatus? GetApplicationStatus(ActiveProcess process, IntPtr windowHandle)
        {
            if (!process.ProcessName.IsBraveProcess())
                return null;

            // Versions from 0x40 (64) upward are not judged here and return null.
            if (!HandlesVersion(process.ProductMajorPart))
                return null;

            return IsSuspended(windowHandle)
                ? ApplicationStatus.Suspended
                : ApplicationStatus.NotSuspended;
        }

        private bool IsSuspended(IntPtr windowHandle, string title)
        {

            // Reads the raw window text, which can be null if the call returns zero characters.
            string textValue = GetAdditionalStatusInfoFromText(windowHandle);

            // When the title does not start with that text, only the fixed private-window suffix
            // marks it suspended.
            if (!title.StartsWith(textValue, StringComparison.OrdinalIgnoreCase))
                return title.EndsWith(" - Brave Nuwe private-venster", StringComparison.OrdinalIgnoreCase);

            // Looks for a separator character followed by two whitespace characters and "Brave" in
            // the rest of the title.
            Match match = Regex.Match(title.Substring(textValue.Length).Trim(), @"[-\+•]\s{2}Brave");
            if (!match.Success)
                return false;

            // The whole match, without its leading separator, trimmed of spaces and a trailing ')',
            // is used as the profile name.
            string profileName = match.Groups[0].ToString().TrimStart('-', '+', '•').Trim().TrimEnd(')');
            return TestBravePrivateBrowsing(windowHandle, profileName);
        }

        private bool TestBravePrivateBrowsing(IntPtr windowHandle, string profileName)
        {
            // If the profile button path cannot be found, the window is taken as suspended.
            if (!_braveProfileProvider.TestRules(windowHandle, profileName))
                return true;

            // A found path with no name value also means suspended.
            return _braveProfileProvider.GetUserProfile(windowHandle, profileName) == null;
        }


        protected virtual bool HandlesVersion(int? productMajorPart) => !(productMajorPart >= 0x40);

        private static string GetAdditionalStatusInfoFromText(IntPtr windowHandle)
        {
            var text = new System.Text.StringBuilder(WindowsFunctions.GetWindowTextLength(windowHandle) + 1);
            if (WindowsFunctions.GetWindowText(windowHandle, text, text.Capacity) != 0)
                return text.ToString();
            else
                return null;
        }
    }
}
