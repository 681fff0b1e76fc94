using System;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using Microsoft.Extensions.Logging;
using Plugins.Common;
using UIAComWrapper;

namespace ManicTime.Client.Plugins.Brave
{
    public class Brave88Automation : IAutomationDocumentRetreiver
    {
        private readonly AutomationPath _addressBarPath;
        private ILogger<Brave88Automation> _logger;

        public Brave88Automation(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger<Brave88Automation>();

            // The address bar is found by walking four panes, then a group, then the edit box,
            // matching on control type only.
            AutomationNodeRule[] addressBarPath = new[]
            {
                new AutomationNodeRule(ControlType.Pane, null),
                new AutomationNodeRule(ControlType.Pane, null),
                new AutomationNodeRule(ControlType.Pane, null),
                new AutomationNodeRule(ControlType.Pane, null),
                new AutomationNodeRule(ControlType.Group, null),
                new AutomationNodeRule(ControlType.Edit, null)
            };
            _addressBarPath = new AutomationPath(addressBarPath, _logger, true);
        }

        public bool TestRules(IntPtr windowHandle)
        {
            // The message template has a {Library} placeholder but no argument is passed.
            _logger.LogDebug("Testing rules for {Library} to see if it's supported.");

            return _addressBarPath.TestPath(windowHandle);
        }

        public DocumentInfo GetDocumentFromProcess(IntPtr windowHandle)
        {
            Uri url;
            // Null text or text that cannot be parsed into a host-bearing URI yields null.
            if ((url = _addressBarPath.GetTextValue(windowHandle).ParseUri()) != null)
            {
                // Grouping by host puts every page of a site under one group, e.g. a path on
                // example.com groups as "example.com".
                return new DocumentInfo
                {
                    DocumentGroupName = url.Host,
                    DocumentName = url.ToString(),
                    DocumentType = "WebBrowser"
                };
            }

            return null;
        }
    }
}
