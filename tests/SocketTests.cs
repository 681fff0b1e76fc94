using Plugins.Socket;
using WebSocketSharp;

namespace Tests;

public class SocketTests
{
    /// <summary>Sends the reports as the browser does and runs the window command until it gives the
    /// document. The connection stays open until then; one that is not open (the server may still
    /// be starting, and the WebSocket library drops a session whose first report comes before the
    /// session has opened) is made again and the reports sent again.</summary>
    private static string[] SendAndAsk(string window, string document, params string[] reports)
    {
        _ = TestHost.Host;
        var deadline = DateTime.UtcNow.AddSeconds(10);
        WebSocket client = null;
        try
        {
            while (true)
            {
                if (client?.ReadyState != WebSocketState.Open)
                {
                    client = new WebSocket($"ws://localhost:{DocumentSocketServer.Port}/");
                    client.Connect();
                    if (client.ReadyState == WebSocketState.Open)
                        foreach (var report in reports)
                            client.Send(report);
                }

                var lines = TestHost.Run("window " + window);
                if (lines[0] == document || DateTime.UtcNow > deadline)
                    return lines;
                Thread.Sleep(50);
            }
        }
        finally
        {
            client?.Close();
        }
    }

    [Fact]
    public void BrowserReportGivesDocumentAndPrivateStatus()
    {
        Assert.Equal(["document: example.com | https://example.com/a/b | WebBrowser", "status: Private"],
            SendAndAsk("chrome 120 4242 1 B", "document: example.com | https://example.com/a/b | WebBrowser",
                """{"ProcessName":"chrome","ProcessId":4242,"Url":"https://example.com/a/b","Title":"B","IsPrivate":true}"""));
        Assert.Equal(["document: none", "status: Public"], TestHost.Run("window firefox 120 4343 1 B"));
    }

    [Fact]
    public void ReportWithoutProcessIdIsFoundByProcessNameAndEdgeReadsChrome()
    {
        // The first report has neither id nor name: it is dropped and the next one is still read.
        Assert.Equal(["document: example.org | https://example.org/x | WebBrowser", "status: Public"],
            SendAndAsk("msedge 120 5151 1 X", "document: example.org | https://example.org/x | WebBrowser",
                """{"Url":"https://nobody.example/"}""",
                """{"ProcessName":"Chrome","Url":"https://example.org/x","IsPrivate":false}"""));
    }
}
