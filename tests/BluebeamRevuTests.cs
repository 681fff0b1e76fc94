using System.Text;

namespace Tests;

public class BluebeamRevuTests
{
    private static void WriteDatabase(int version, params (string Directory, string FileName, long Ticks)[] entries)
    {
        var folder = Path.Combine(TestHost.AppData, $"Bluebeam Software\\Revu\\{version}");
        Directory.CreateDirectory(folder);
        using var writer = new BinaryWriter(File.Create(Path.Combine(folder, "RecentFilesV2.db3")), Encoding.UTF8);
        writer.Write(0L);
        writer.Write(0u);
        writer.Write((uint)entries.Length);
        foreach (var entry in entries)
        {
            writer.Write(0L);
            writer.Write(false);
            writer.Write(entry.Directory);
            writer.Write(entry.FileName);
            writer.Write(entry.Ticks);
            writer.Write(3);
            writer.Write("category");
            writer.Write(" tag ");
        }
    }

    [Fact]
    public void TitleNamingAHistoryEntryGivesItsFolderAndFile()
    {
        _ = TestHost.Host;
        WriteDatabase(20, ("C:\\Old", "Plan.pdf", 100), ("C:\\Docs", "Plan.pdf", 200), ("C:\\Docs", "Site.pdf", 100));

        Assert.Equal("document: Plan.pdf | " + Path.Combine("C:\\Docs", "Plan.pdf") + " | PDF Document",
            TestHost.Document("Revu 20 7 1 Plan.pdf - Bluebeam Revu x64"));
        Assert.Equal("document: Site.pdf | " + Path.Combine("C:\\Docs", "Site.pdf") + " | PDF Document",
            TestHost.Document("Revu 20 7 1 Site.pdf* - Bluebeam Revu x64"));
        Assert.Equal("document: none", TestHost.Document("Revu 20 7 1 Other.pdf - Bluebeam Revu x64"));
    }

    [Fact]
    public void MissingOrTruncatedDatabaseGivesNoDocument()
    {
        _ = TestHost.Host;
        Assert.Equal("document: none", TestHost.Document("Revu 30 7 1 Plan.pdf - Bluebeam Revu x64"));

        WriteDatabase(21, ("C:\\Docs", "Plan.pdf", 200));
        var path = Path.Combine(TestHost.AppData, "Bluebeam Software\\Revu\\21", "RecentFilesV2.db3");
        File.WriteAllBytes(path, File.ReadAllBytes(path)[..30]);
        Assert.Equal("document: none", TestHost.Document("Revu 21 7 1 Plan.pdf - Bluebeam Revu x64"));
    }
}
