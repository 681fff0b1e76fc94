using System;
using System.IO;
using System.Linq;

/// <summary>
/// Provides methods for parsing binary files and extracting records.
/// </summary>
internal static class DocumentReader
{
    /// <summary>
    /// Reads records from a binary stream.
    /// </summary>
    /// <param name="reader">An instance of BinaryReader.</param>
    /// <returns>An array of records.</returns>
    public static DocumentFile[] ReadDocumentRecords(BinaryReader reader)
    {
        // Header layout: an 8-byte value, a 4-byte value, then the 4-byte record count; fields
        // must be read in this exact order.
        var reserved = reader.ReadInt64();
        var reserved2 = reader.ReadUInt32();
        var recordCount = reader.ReadUInt32();

        // Casting a count above int.MaxValue gives a negative number and Range throws; a truncated
        // stream throws EndOfStreamException, which the caller catches.
        var recordList = Enumerable
            .Range(1, (int)recordCount)
            .Select(_ =>
            {
                // Each record starts with an 8-byte value and a boolean that are read only to
                // advance the stream.
                reserved = reader.ReadInt64();
                reader.ReadBoolean();
                return ParseStruct(reader);
            })
            .ToArray();

        return recordList;
    }

    /// <summary>
    /// Parses data block records from the binary stream that represent DocumentHistory items.
    /// </summary>
    /// <param name="reader">The BinaryReader instance.</param>
    /// <returns>An instance of DocumentFile.</returns>
    private static DocumentFile ParseStruct(BinaryReader reader)
    {
        // Strings use BinaryReader's length-prefixed UTF-8 format; the order below must match the
        // on-disk record layout.
        var directory = reader.ReadString();
        var fileName = reader.ReadString();
        var lastWriteUtc = new DateTime(reader.ReadInt64());
        var version = reader.ReadInt32();
        var category = reader.ReadString();
        var tag = reader.ReadString().Trim();
        return new DocumentFile(directory, fileName, lastWriteUtc, version, category, tag);
    }
}
