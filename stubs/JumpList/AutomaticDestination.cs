// Stand-in for the JumpList package (not served here): reads the destination list ("DestList"
// stream) of an automatic-destinations jump-list file, a compound file, through OpenMcdf.
using System.Text;
using OpenMcdf;

namespace JumpList.Automatic;

/// <summary>One entry of the destination list: a path and when it was last used.</summary>
public class DestListEntry
{
    public string Path { get; init; }

    public DateTime LastModified { get; init; }
}

/// <summary>
/// An automatic-destinations jump list. DestList layout: a 32-byte header (version, entry count,
/// …), then per entry 100 bytes of ids and host name, the last-modified FILETIME, 20 more bytes,
/// the path's length in characters (UInt16), the UTF-16 path and 4 trailing bytes.
/// </summary>
public class AutomaticDestination
{
    private const int HeaderSize = 32;
    private const int LastModifiedOffset = 100;
    private const int PathLengthOffset = 128;

    public IReadOnlyList<DestListEntry> DestListEntries { get; }

    private AutomaticDestination(IReadOnlyList<DestListEntry> entries)
    {
        DestListEntries = entries;
    }

    public static AutomaticDestination Load(string path)
    {
        using var root = RootStorage.OpenRead(path);
        using var reader = new BinaryReader(root.OpenStream("DestList"), Encoding.Unicode);
        reader.ReadInt32();
        var count = reader.ReadInt32();
        reader.BaseStream.Position = HeaderSize;
        var entries = new List<DestListEntry>();
        for (var i = 0; i < count; i++)
        {
            reader.ReadBytes(LastModifiedOffset);
            var lastModified = DateTime.FromFileTimeUtc(reader.ReadInt64());
            reader.ReadBytes(PathLengthOffset - LastModifiedOffset - sizeof(long));
            var pathLength = reader.ReadUInt16();
            var entryPath = Encoding.Unicode.GetString(reader.ReadBytes(pathLength * 2));
            reader.ReadInt32();
            entries.Add(new DestListEntry { Path = entryPath, LastModified = lastModified });
        }
        return new AutomaticDestination(entries);
    }
}
