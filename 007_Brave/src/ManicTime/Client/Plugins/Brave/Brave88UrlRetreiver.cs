using Microsoft.Extensions.Logging;
using System;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

namespace ManicTime.Client.Plugins.Brave
{
    /// <summary>
    /// Only handles major versions up to 88; later versions are left to the other retrievers
    /// registered for this process.
    /// </summary>
    [DocumentRetreiver(CallOrder = 3, DocumentCacheOption = DocumentCacheOption.Tab)]
    public class Brave88UrlRetreiver : IDocumentRetreiver
    {
        private Brave88Automation _brave;

        private readonly ILogger<Brave88UrlRetreiver> _logger;

        public Brave88UrlRetreiver(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger<Brave88UrlRetreiver>();
            _brave = new Brave88Automation(loggerFactory);
        }

        public DocumentInfo GetDocument(ApplicationInfo application)
        {
            // Both the process name and the version must match, otherwise null lets the next
            // retriever try.
            if (application.ProcessName.IsBraveProcess() && HandlesVersion(application.ProductMajorPart))
            {
                try
                {
                    // Automation failures are logged and swallowed so one bad window yields null
                    // instead of breaking tracking.
                    return _brave.GetDocumentFromProcess(application.WindowHandle);
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Failed to get document.");
                }
            }

            return null;
        }

        protected virtual bool HandlesVersion(int? productMajorPart) => productMajorPart <= 88;
    }
}
