/*
 * Reports which document is open in a running Inventor process. CheckForProcess accepts a process
 * by name, and GetDocumentInfo reads the active document's full path from Inventor's COM
 * application object. Each result is stored under the window title. When Inventor rejects the call
 * with RpcServerCallRetryLater, the last result stored for that title is returned instead.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using Finkit.ManicTime.Common.Win32.COM;

namespace Plugins.AutoDeskInventor;

[DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.KeepIFProcessExists)]
public class InventorRetriever : DocumentRetreiverBase
{
    private const uint RpcServerCallRetryLater = 0x8001010A;

    protected override bool CheckForProcess(ApplicationInfo application)
    {
        return string.Equals(application.ProcessName, "Inventor", StringComparison.OrdinalIgnoreCase);
    }

    protected override DocumentInfo GetDocumentInfo(ApplicationInfo application)
    {
        try
        {
            var documentInfo = GetActiveDocument();
            // A null result is stored too, and entries are never removed.
            _cache[application.WindowTitle] = documentInfo;
            return documentInfo;
        }
        catch (COMException e) when ((uint)e.ErrorCode == RpcServerCallRetryLater)
        {
            // Inventor is busy: answer what this window showed last.
            return _cache.GetValueOrDefault(application.WindowTitle);
        }
    }

    private DocumentInfo GetActiveDocument()
    {
        dynamic applicationObj = null;
        DocumentInfo documentInfo = null;
        try
        {
            applicationObj = MarshalEx.GetActiveObject("Inventor.Application");

            dynamic activeDocumentObj = ReflectionDynamicWrapperExtension.ToDynamicWrapper(applicationObj).ActiveDocument;
            dynamic activeDocumentPath = ReflectionDynamicWrapperExtension.ToDynamicWrapper(activeDocumentObj).FullFileName;

            // A null or empty path leaves documentInfo null, so nothing is reported.
            if (!string.IsNullOrEmpty(activeDocumentPath))
            {
                // For example, the path C:\Parts\Bracket.ipt gives the group name Bracket.ipt, and
                // the full path becomes the document name.
                documentInfo = new DocumentInfo
                {
                    DocumentGroupName = Path.GetFileName(activeDocumentPath),
                    DocumentName = activeDocumentPath,
                    DocumentType = "<document type>",
                };
            }
        }
        finally
        {
            // The finally block releases the application object even when a property read throws.
            // Any other COMException still reaches GetDocumentInfo uncaught.
            if (applicationObj != null)
                Marshal.FinalReleaseComObject(applicationObj);
        }
        return documentInfo;
    }

    /// <summary>
    /// Keyed by window title, using the default case-sensitive comparison.
    /// </summary>
    readonly Dictionary<string, DocumentInfo> _cache = new Dictionary<string, DocumentInfo>();
}
