using Plugins.Socket;
using WebSocketSharp;

namespace Tests;

public class SocketTests
{
    /// <summary>Sends the reports as the browser does and runs the window command until it gives the
    /// document (the connection stays open until then).</summary>
    private static string[] SendAndAsk(string window, string document, params string[] reports)
    {
        _ = TestHost.Host;
        var deadline = DateTime.UtcNow.AddSeconds(10);
        var url = $"ws://localhost:{DocumentSocketServer.Port}/";
        var client = new WebSocket(url);
        client.Connect();
        // The server may still be starting (its timer retries a failed start every second).
        while (client.ReadyState != WebSocketState.Open && DateTime.UtcNow < deadline)
        {
            Thread.Sleep(200);
            client = new WebSocket(url);
            client.Connect();
        }
        using var connection = client;
        foreach (var report in reports)
            client.Send(report);
        string[] lines;
        while ((lines = TestHost.Run("window " + window))[0] != document && DateTime.UtcNow < deadline)
            Thread.Sleep(50);
        return lines;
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
