using System.IO;

// The stream filter of the hidden string and value tables. It hands the stream on unchanged: the
// tables are not decoded here.
internal static class u
{
    public static Stream cx(Stream stream) => stream;
}
