using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Socket;

public class SocketDocumentRetreiver: IDocumentRetreiver
{
    private DocumentSocketServer Cake;
    /// <summary>
    /// Creating the retriever starts the socket server and its timer.
    /// </summary>
    public SocketDocumentRetreiver()
    {
        Cake = new DocumentSocketServer();
    }
    
    public DocumentInfo? GetDocument(ApplicationInfo application)
    {
        return DocumentSocketServer.GetDocument(application.ProcessName, application.ProcessId);
    }
}
