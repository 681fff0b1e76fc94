using ManicTime.Client.Tracker.Win;
using UIAComWrapper;

namespace Tests;

public class BraveTests
{
    /// <summary>A window whose tree is four panes, the last holding the group with the address box (if any)
    /// and the profile button (if any).</summary>
    private static void Window(int handle, string name, string windowText, string address = null, string profileButton = null)
    {
        _ = TestHost.Host;
        var group = new List<AutomationElement> { new(ControlType.Group, children: address == null ? [] : [new AutomationElement(ControlType.Edit, value: address)]) };
        if (profileButton != null)
            group.Add(new AutomationElement(ControlType.Button, profileButton, legacyDescription: "", legacyDefaultAction: "Press"));
        var tree = new AutomationElement(ControlType.Pane, children: group.ToArray());
        for (var i = 0; i < 3; i++)
            tree = new AutomationElement(ControlType.Pane, children: tree);
        AutomationElement.Register(handle, new AutomationElement(ControlType.Pane, name, children: tree));
        WindowsFunctions.SetWindowText(handle, windowText);
    }

    [Fact]
    public void AddressBarGivesTheUrlForEveryVersion()
    {
        Window(501, "Today - Brave", "Today - Brave", "example.com/news/today");

        foreach (var version in new[] { 85, 90, 100 })
            Assert.Equal("document: example.com | http://example.com/news/today | WebBrowser", TestHost.Document($"brave {version} 9 501 Today - Brave"));
        Assert.Equal("document: none", TestHost.Document("opera 85 9 501 Today - Brave"));
    }

    [Fact]
    public void TreeWithoutTheAddressBoxGivesNoDocument()
    {
        Window(502, "Today - Brave", "Today - Brave");
        Assert.Equal("document: none", TestHost.Document("brave 85 9 502 Today - Brave"));
        Assert.Equal("document: none", TestHost.Document("brave 85 9 599 Unknown window"));
    }

    [Fact]
    public void PrivateWindowsAreSuspended()
    {
        Window(511, "News - Brave Nuwe private-venster", "Brave");
        Window(512, "News", "News");
        Window(513, "News -  Brave", "News", profileButton: "Brave");
        Window(514, "News -  Brave", "News", profileButton: "Someone");

        Assert.Contains("status: Suspended", TestHost.Run("window brave 60 9 511 News"));
        Assert.Contains("status: NotSuspended", TestHost.Run("window brave 60 9 512 News"));
        Assert.Contains("status: NotSuspended", TestHost.Run("window brave 75 9 513 News"));
        Assert.Contains("status: Suspended", TestHost.Run("window brave 60 9 514 News"));
        Assert.DoesNotContain(TestHost.Run("window brave 66 9 511 News"), line => line.Contains("Suspended"));
        Assert.DoesNotContain(TestHost.Run("window opera 60 9 511 News"), line => line.Contains("Suspended"));
    }
}
