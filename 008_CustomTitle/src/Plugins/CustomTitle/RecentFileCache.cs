using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.CustomTitle;

/// <summary>
/// Keeps the document found for the last window asked, answered again while that window keeps its
/// title and dropped, with the jump-list retries, when the window or its title changes.
/// </summary>
public class RecentFileCache
{
    private const int MaxJumpListFileRetries = 3;

    private IntPtr windowHandle;
    private string? windowTitle;
    private DocumentInfo? document;
    private int jumpListFileRetries;

    public DocumentInfo? GetOrClearFromCache(ApplicationInfo application)
    {
        if (application.WindowHandle != windowHandle || application.WindowTitle != windowTitle)
        {
            windowHandle = application.WindowHandle;
            windowTitle = application.WindowTitle;
            Clear();
        }

        return document;
    }

    public void Cache(ApplicationInfo application, DocumentInfo documentInfo)
    {
        windowHandle = application.WindowHandle;
        windowTitle = application.WindowTitle;
        document = documentInfo;
    }

    /// <summary>
    /// Counts one more jump-list lookup that found no path when <paramref name="count"/> is set;
    /// true once the retries are used up.
    /// </summary>
    public bool CheckJumpListFileRetryExceeded(bool count)
    {
        if (count)
            jumpListFileRetries++;

        return jumpListFileRetries >= MaxJumpListFileRetries;
    }

    public void Clear()
    {
        document = null;
        jumpListFileRetries = 0;
    }
}
