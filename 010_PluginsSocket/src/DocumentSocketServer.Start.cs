using System.Net;
using Finkit.ManicTime.Shared.Logging;
using WebSocketSharp.Server;

namespace Plugins.Socket;

public partial class DocumentSocketServer
{
    /// <summary>
    /// The loopback port the browser extension connects to (ws://localhost:8757/).
    /// </summary>
    public const int Port = 8757;

    private readonly object _startLock = new();

    /// <summary>
    /// Starts the server unless it already listens; a failed start is logged and the timer tries
    /// again.
    /// </summary>
    private void EnsureServerStarted()
    {
        lock (_startLock)
        {
            if (webSocketServer != null && webSocketServer.IsListening)
                return;

            try
            {
                webSocketServer = new WebSocketServer(IPAddress.Loopback, Port, false);
                webSocketServer.Log.Output = (data, _) => ApplicationLog.WriteError(data.Message);
                webSocketServer.AddWebSocketService<DocumentExtension>("/");
                webSocketServer.Start();
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError($"Document socket server failed to start on port {Port}.", ex);
            }
        }
    }
}
