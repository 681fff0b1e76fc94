// Stand-in for the host program's application-tracking types: the host cannot be had, so this
// holds the plain shapes the plug-ins use (see the README, "Stand-ins").
namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking
{
    public class ApplicationInfo
    {
        public string ProcessName { get; set; }
        public int? ProcessId { get; set; }
        public int? ProductMajorPart { get; set; }
        public IntPtr WindowHandle { get; set; }
        public string WindowTitle { get; set; }
    }

    public class ActiveProcess
    {
        public string ProcessName { get; set; }
        public int? ProcessId { get; set; }
        public int? ProductMajorPart { get; set; }
    }

    public class DocumentInfo
    {
        public const string DocumentTypeUrl = "WebBrowser";
        public const string DocumentTypeFilePath = "File";

        public string DocumentGroupName { get; set; }
        public string DocumentName { get; set; }
        public string DocumentType { get; set; }
        public string Title { get; set; }
    }

    public enum DocumentCacheOption { DoNotCache, WindowTitle, StartTimeAndTitle, Tab, KeepIFProcessExists, FullCache }

    [AttributeUsage(AttributeTargets.Class)]
    public class DocumentRetreiverAttribute : Attribute
    {
        public DocumentCacheOption DocumentCacheOption { get; set; }
        public int CallOrder { get; set; }
    }

    public interface IDocumentRetreiver
    {
        DocumentInfo GetDocument(ApplicationInfo application);
    }

    public enum ApplicationStatus { Public, Private, Suspended, NotSuspended }

    public interface IApplicationStatusProvider
    {
        ApplicationStatus? GetApplicationStatus(ActiveProcess process, IntPtr windowHandle);
    }
}

namespace ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking
{
    using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

    public abstract class DocumentRetreiverBase : IDocumentRetreiver
    {
        public DocumentInfo GetDocument(ApplicationInfo application) =>
            CheckForProcess(application) ? GetDocumentInfo(application) : null;

        protected abstract bool CheckForProcess(ApplicationInfo application);

        protected abstract DocumentInfo GetDocumentInfo(ApplicationInfo application);
    }
}

namespace ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking
{
    using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

    public interface IAutomationDocumentRetreiver
    {
        bool TestRules(IntPtr windowHandle);

        DocumentInfo GetDocumentFromProcess(IntPtr windowHandle);
    }
}

namespace ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking
{
    public enum ApplicationStatusCacheOption { DoNotCache, Application }

    [AttributeUsage(AttributeTargets.Class)]
    public class ApplicationStatusProviderAttribute : Attribute
    {
        public ApplicationStatusCacheOption ApplicationStatusCacheOption { get; set; }
    }
}

namespace ManicTime.Client.Tracker.Win
{
    using System.Text;

    /// <summary>Window text as the window functions give it, from a table that a caller fills.</summary>
    public static class WindowsFunctions
    {
        private static readonly Dictionary<IntPtr, string> WindowTexts = new();

        public static void SetWindowText(IntPtr windowHandle, string text)
        {
            lock (WindowTexts)
                WindowTexts[windowHandle] = text;
        }

        public static int GetWindowTextLength(IntPtr windowHandle)
        {
            lock (WindowTexts)
                return WindowTexts.GetValueOrDefault(windowHandle)?.Length ?? 0;
        }

        /// <summary>Copies at most maxCount - 1 characters; gives the number copied.</summary>
        public static int GetWindowText(IntPtr windowHandle, StringBuilder text, int maxCount)
        {
            string windowText;
            lock (WindowTexts)
                windowText = WindowTexts.GetValueOrDefault(windowHandle) ?? "";
            var copied = windowText[..Math.Min(windowText.Length, Math.Max(maxCount - 1, 0))];
            text.Clear().Append(copied);
            return copied.Length;
        }
    }
}
