using System.Text;
using OpenMcdf;
using Plugins.CustomTitle;

namespace Tests;

public class CustomTitleTests
{
    private static readonly string LocalRules = Path.Combine(TestHost.Content, Strings.CustomTitleRulesFileName);
    private static readonly string JumpLists = Path.Combine(TestHost.AppData, "Microsoft", "Windows", "Recent", "AutomaticDestinations");

    static CustomTitleTests()
    {
        _ = TestHost.Host;
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, Strings.CustomTitleCommonRulesFileName),
            "notepad\t(.*) - Notepad$\t\t\t\t\t\tcommon-$1" + Environment.NewLine + "nano\t(.*) - nano" + Environment.NewLine);
    }

    private static void WriteLocalRules(params string[] lines) =>
        File.WriteAllText(LocalRules, string.Join(Environment.NewLine, lines) + Environment.NewLine);

    /// <summary>Asks for the window until it gives the document (the rules file is watched, so an
    /// edit is seen a moment later) and gives the last answer.</summary>
    private static string AskUntil(string window, string document)
    {
        var deadline = DateTime.UtcNow.AddSeconds(10);
        string answer;
        while ((answer = TestHost.Document(window)) != document && DateTime.UtcNow < deadline)
            Thread.Sleep(50);
        return answer;
    }

    private static void WriteJumpList(string name, params (string Path, DateTime LastModified)[] entries)
    {
        Directory.CreateDirectory(JumpLists);
        using var root = RootStorage.Create(Path.Combine(JumpLists, name + ".automaticDestinations-ms"));
        using var writer = new BinaryWriter(root.CreateStream("DestList"), Encoding.Unicode);
        writer.Write(4);
        writer.Write(entries.Length);
        writer.Write(new byte[24]);
        foreach (var entry in entries)
        {
            writer.Write(new byte[100]);
            writer.Write(entry.LastModified.ToFileTimeUtc());
            writer.Write(new byte[20]);
            writer.Write((ushort)entry.Path.Length);
            writer.Write(Encoding.Unicode.GetBytes(entry.Path));
            writer.Write(0);
        }
    }

    [Fact]
    public void RulesTurnTitlesIntoDocumentsLocalFirst()
    {
        WriteLocalRules("# notepad\tcomment (.*)", "notepad without a tab", "notepad\t(.*) - Notepad",
            "wordpad\t(.*) - WordPad\t(.*)\\.rtf - WordPad");

        Assert.Equal("document: Plan.txt | Plan.txt | FileName", AskUntil("notepad 1 10 1 Plan.txt - Notepad", "document: Plan.txt | Plan.txt | FileName"));
        Assert.Equal("document: Letter.rtf | Letter | FileName", TestHost.Document("wordpad 1 11 2 Letter.rtf - WordPad"));
        Assert.Equal("document: a.c | a.c | FileName", TestHost.Document("nano 1 12 3 a.c - nano"));
        Assert.Equal("document: none", TestHost.Document("notepad 1 10 1 Untitled"));

        // Saved as an editor does: a new file renamed onto the rules file.
        File.WriteAllText(LocalRules + ".new", "notepad\t(.*)\\.txt - Notepad" + Environment.NewLine);
        File.Move(LocalRules + ".new", LocalRules, true);
        Assert.Equal("document: Plan | Plan | FileName", AskUntil("notepad 1 10 1 Plan.txt - Notepad", "document: Plan | Plan | FileName"));
    }

    [Fact]
    public void ReplacementThatDoesNotMatchPassesToTheNextRule()
    {
        WriteLocalRules("editor\tnever\t\t\t\t\t\t$0", "editor\t(.*) - Editor\tnever\t\t\t\tx\t$1",
            "editor\t(.*) - Editor\t\t\t\t\t\tdoc:$1");

        Assert.Equal("document: doc:Notes | doc:Notes | FileName", AskUntil("editor 1 20 5 Notes - Editor", "document: doc:Notes | doc:Notes | FileName"));
    }

    [Fact]
    public void UnreadableLocalRulesFileLeavesTheCommonRules()
    {
        WriteLocalRules("notepad\t(.*) - Notepad");
        Assert.Equal("document: Draft.txt | Draft.txt | FileName", AskUntil("notepad 1 10 6 Draft.txt - Notepad", "document: Draft.txt | Draft.txt | FileName"));

        using (var locked = new FileStream(LocalRules, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
        {
            locked.WriteByte((byte)'#');
            locked.Flush();
            Assert.Equal("document: common-Draft.txt | common-Draft.txt | FileName",
                AskUntil("notepad 1 10 6 Draft.txt - Notepad", "document: common-Draft.txt | common-Draft.txt | FileName"));
        }
    }

    [Fact]
    public void JumpListGivesTheRecentFilePath()
    {
        var jumpListRetriever = (JumpListRecentFileRetriever)TestHost.Host.Services.GetService(typeof(JumpListRecentFileRetriever))!;
        WriteLocalRules("notepad\t(.*) - Notepad");
        AskUntil("notepad 1 10 7 Plan.txt - Notepad", "document: Plan.txt | Plan.txt | FileName");
        jumpListRetriever.SetIsEnabled(true);
        try
        {
            WriteJumpList("a", ("D:\\Old\\Plan.txt", new DateTime(2024, 1, 1)), ("C:\\Docs\\Plan.txt", new DateTime(2024, 3, 1)));
            Assert.Equal("document: Plan.txt | C:\\Docs\\Plan.txt | FileName", TestHost.Document("notepad 1 10 8 Plan.txt - Notepad"));

            // A list without the document: asked again until the retries are used up, then cached.
            WriteJumpList("a", ("C:\\Docs\\Other.txt", new DateTime(2024, 3, 1)));
            for (var i = 0; i < 3; i++)
                Assert.Equal("document: Plan.txt | Plan.txt | FileName", TestHost.Document("notepad 1 10 9 Plan.txt - Notepad"));
            WriteJumpList("a", ("C:\\Docs\\Plan.txt", new DateTime(2024, 3, 2)));
            Assert.Equal("document: Plan.txt | Plan.txt | FileName", TestHost.Document("notepad 1 10 9 Plan.txt - Notepad"));
        }
        finally
        {
            jumpListRetriever.SetIsEnabled(false);
            Directory.Delete(JumpLists, true);
        }
    }
}
