using System.IO;

// The stream filter of the hidden string and value tables. It hands the stream on unchanged: the
// tables are not decoded here.
internal static class ResourceStreamFilter
{
    public static Stream Apply(Stream stream) => stream;
}
