using UIAComWrapper;
using Microsoft.Extensions.Logging;
using Plugins.Common;
using System;
using ManicTime.Client.Tracker.Win;

namespace ManicTime.Client.Plugins.Brave; 

public class BraveUserProfileAutomation {
        private readonly ILogger<BraveUserProfileAutomation> _logger;

        public BraveUserProfileAutomation(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger<BraveUserProfileAutomation>();
        }

        /// <summary>
        /// Builds a new path per call because the last rule captures the requested user name.
        /// </summary>
        private AutomationPath CreatePath(string user)
        {
            AutomationNodeRule[] rules = new[]
            {
                new AutomationNodeRule(ControlType.Pane, null),
                new AutomationNodeRule(ControlType.Pane, null),
                new AutomationNodeRule(ControlType.Pane, null),
                new AutomationNodeRule(ControlType.Pane, null),
                new AutomationNodeRule(ControlType.Button,
                    (AutomationElement element) =>
                    {
                        AutomationElement.AutomationElementInformation info = element.Current;
                        // The button must be enabled and named exactly as the user, compared
                        // case-sensitively.
                        if (info.IsEnabled && info.Name == user)
                        {
                            LegacyIAccessiblePattern.LegacyIAccessiblePatternInformation pattern = element
                                .TryExtractPattern<LegacyIAccessiblePattern>
                                    (LegacyIAccessiblePattern.Pattern).Current;
                            // Accepts the button only when its legacy description is empty and it
                            // has a default action.
                            return pattern.Description == "" && pattern.DefaultAction != "";

                        }

                        return false;

                    })
            };

            AutomationPath path = new AutomationPath(rules, _logger, true);

            return path;
        }

        public bool TestRules(IntPtr windowHandle, string user)
        {
            // The message template has a {Library} placeholder but no argument is passed.
            _logger.LogDebug("Testing rules for {Library} to see if it's supported.");

            var path = CreatePath(user);

            return path.TestPath(windowHandle);
        }

        public string GetUserProfile(IntPtr windowHandle, string user)
        {
            AutomationPath path = CreatePath(user);
            // Returns the matched button's name, or whatever the path yields when nothing matches.
            return path.GetNameValue(windowHandle);
        }

    }
