/*
 * Keeps the latest document reported over a WebSocket by browser extensions and turns it into a
 * DocumentInfo for the tracker. DocumentExtension parses each JSON message and stores it in one of
 * two shared static caches, keyed by process id or by lowercased process name. GetDocument and
 * IsPrivate read back through GetBrowserMessage. The constructor must run before any lookup, since
 * it creates both caches.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Newtonsoft.Json;
using WebSocketSharp;
using WebSocketSharp.Server;
using DocumentInfo = ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking.DocumentInfo;

namespace Plugins.Socket;

/// <summary>
/// Shape of each JSON socket message; every field is optional, and a null DocumentType makes the
/// message be handled as a URL.
/// </summary>
public class BrowserMessage
{
    public string? ProcessName { get; set; }

    public int? ProcessId { get; set; }

    public string? Title { get; set; }

    public bool? IsPrivate { get; set; }

    public string? Url { get; set; }

    public string? DocumentType { get; set; }

    public string? Document { get; set; }

    public string? DocumentName { get; set; }

    public string? DocumentGroup { get; set; }
}

public partial class DocumentSocketServer
{
    private int closeOnUse;
    /// <summary>
    /// Maps lowercased process names to the key used in the name cache, so msedge lookups read
    /// entries stored under chrome.
    /// </summary>
    public static Dictionary<string, string> _mapProcessNames = new()
    {
        { "chrome", "chrome" },
        { "chrome.exe", "chrome" },
        { "msedge", "chrome" },
        { "msedge.exe", "chrome" }
    };

    private WebSocketServer webSocketServer;

    public DocumentSocketServer()
    {
        closeOnUse = 2;

        // Both caches get a 20-minute time-to-live; creating another instance replaces the static
        // caches and drops what they held.
        System.TimeSpan? timeToLive = TimeSpan.FromMinutes(20);
        DocumentCacheById =
            new Finkit.ManicTime.Shared.LruCache<int?, BrowserMessage>(null, timeToLive);
        DocumentCacheByProcessName =
            new Finkit.ManicTime.Shared.LruCache<string, BrowserMessage>(null, timeToLive);

        var timer = new System.Timers.Timer();

        // Hook up the Elapsed event for the timer. 
        timer.Elapsed += OnTimedEvent;
        // Repeats every second, so EnsureServerStarted is called again once per second.
        timer.AutoReset = true;
        timer.Interval = 1000;
        timer.Start();

        EnsureServerStarted();
    }

    public static Finkit.ManicTime.Shared.LruCache<int?, BrowserMessage> DocumentCacheById { get; private set; }

    public static Finkit.ManicTime.Shared.LruCache<string, BrowserMessage> DocumentCacheByProcessName { get; private set; }

    public static DocumentInfo? GetDocument(string processName, int? processId)
    {
        var browser = GetBrowserMessage(processName, processId);

        return browser == null ? null : GetDocument(browser);
    }

    /// <summary>
    /// A message with no type is first rewritten as a URL document; a missing DocumentName is
    /// derived from Document and a missing DocumentGroup from the name, and no name gives no
    /// result.
    /// </summary>
    private static DocumentInfo? GetDocument(BrowserMessage message)
    {
        var documentType = message.DocumentType;
        if (documentType == null)
            return GetDocumentAsUrl(message);

        var documentName = message.DocumentName ?? GetDocument(message.Document, documentType);
        if (documentName == null)
            return null;

        var documentGroup = message.DocumentGroup ?? GetDocumentGroup(documentName, documentType);

        return new DocumentInfo
        {
            DocumentGroupName = documentGroup,
            DocumentName = documentName,
            DocumentType = documentType,
            Title = message.Title
        };
    }

    private static DocumentInfo? GetDocumentAsUrl(BrowserMessage message)
    {
        // This changes the cached message itself, so later lookups of the same entry take the
        // typed path directly.
        message.DocumentType = DocumentInfo.DocumentTypeUrl;

        message.Document = message.Url;

        return GetDocument(message);
    }

    /// <summary>
    /// URL documents are normalized by extracting a URL, giving null when none is found; other
    /// types pass through unchanged.
    /// </summary>
    private static string? GetDocument(string? document, string? documentType)
    {
        if (documentType != DocumentInfo.DocumentTypeUrl)
            return document;

        var url = Finkit.ManicTime.Shared.Helpers.UrlHelper.ExtractUrl(document);
        if (url == null)
            return null;

        return url.ToString();
    }

    /// <summary>
    /// Groups URLs by host and file paths by file name, e.g. C:\docs\a.txt gives a.txt; other types
    /// group under the name itself.
    /// </summary>
    private static string? GetDocumentGroup(string? documentName, string? documentType)
    {
        switch (documentType)
        {
            case DocumentInfo.DocumentTypeUrl:
                var url = Finkit.ManicTime.Shared.Helpers.UrlHelper.ExtractUrl(documentName);
                if (url == null)
                    return null;

                return url.Host;
            case DocumentInfo.DocumentTypeFilePath:
                return Path.GetFileName(documentName);
        }

        return documentName;
    }

    /// <summary>
    /// False when nothing is cached for the process or the message has no IsPrivate value.
    /// </summary>
    public static bool IsPrivate(string processName, int? processId)
        => GetBrowserMessage(processName, processId)?.IsPrivate ?? false;

    /// <summary>
    /// The id cache wins; on a miss the name is lowercased and mapped, e.g. MSEDGE.exe becomes
    /// msedge.exe and then chrome, while an unmapped myapp stays myapp. processName must not be
    /// null.
    /// </summary>
    private static BrowserMessage? GetBrowserMessage(string processName, int? processId)
    {
        var browser = DocumentCacheById.GetValueOrDefault(processId);
        if (browser == null)
            browser = DocumentCacheByProcessName.GetValueOrDefault(_mapProcessNames
                                                                     .GetValueOrDefault(processName.ToLower())
                                                                     ?.ToLower() ?? processName.ToLower());
        return browser;
    }

    private void OnTimedEvent(Object? source, System.Timers.ElapsedEventArgs e)
    {
        EnsureServerStarted();
    }
}

public class DocumentExtension : WebSocketBehavior
{
    public DocumentExtension()
    {
        // Has WebSocketSharp ignore extensions the client asks for in the handshake.
        IgnoreExtensions = true;
    }

    /// <summary>
    /// Each message overwrites the entry for its key; one with a process id is stored only by id,
    /// and one with neither id nor name is dropped.
    /// </summary>
    protected override void OnMessage(MessageEventArgs e)
    {
        var browserMessage = JsonConvert.DeserializeObject<BrowserMessage>(e.Data);
        if (browserMessage == null)
            return;
        if (browserMessage.ProcessId == null)
        {
            if (string.IsNullOrEmpty(browserMessage.ProcessName))
                return;
            DocumentSocketServer.DocumentCacheByProcessName[browserMessage.ProcessName.ToLower()] = browserMessage;
        }
        else
            DocumentSocketServer.DocumentCacheById[browserMessage.ProcessId.Value] = browserMessage;
    }

    protected override void OnOpen()
    {
    }

    protected override void OnClose(CloseEventArgs e)
    {
    }

    protected override void OnError(WebSocketSharp.ErrorEventArgs e)
    {
    }
}
