/*
 * Answers the tracker's document lookups from the socket caches; constructing it creates the
 * server and caches, and each lookup passes the application's process name and id.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Socket;

public class SocketDocumentRetreiver: IDocumentRetreiver
{
    private DocumentSocketServer documentSocketServer;
    public SocketDocumentRetreiver()
    {
        documentSocketServer = new DocumentSocketServer();
    }
    
    public DocumentInfo? GetDocument(ApplicationInfo application)
    {
        return DocumentSocketServer.GetDocument(application.ProcessName, application.ProcessId);
    }
}
