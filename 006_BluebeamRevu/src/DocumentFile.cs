using System;
#nullable enable

/// <summary>
/// One entry from the application's recent-files history; immutable after construction.
/// </summary>
internal class DocumentFile
{
    public DocumentFile(string directory,
        string fileName,
        DateTime lastWriteUtc,
        int version,
        string category,
        string tag)
    {
        Directory = directory;
        FileName = fileName;
        LastWriteUtc = lastWriteUtc;
        Version = version;
        Category = category;
        Tag = tag;
    }

    /// <summary>
    /// Gets the directory path of the document.
    /// </summary>
    public string Directory { get; }

    /// <summary>
    /// Used as the dictionary key after removing its extension, and reported as the document group
    /// name.
    /// </summary>
    public string FileName { get; }

    /// <summary>
    /// Built from raw ticks read from the file, so its Kind is Unspecified despite the name.
    /// </summary>
    public DateTime LastWriteUtc { get; }

    public int Version { get; }

    public string Category { get; }

    public string Tag { get; }
}
