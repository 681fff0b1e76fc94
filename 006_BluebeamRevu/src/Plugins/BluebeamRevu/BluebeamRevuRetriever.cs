using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
#nullable enable

namespace Plugins.BluebeamRevu;

[DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.StartTimeAndTitle)]
public class BluebeamRevuRetriever : DocumentRetreiverBase
{
    /// <summary>
    /// Keyed by product major version; holds the database file's last write time when it was last
    /// parsed, used to skip re-reading an unchanged file.
    /// </summary>
    private readonly Dictionary<int, DateTime> _databaseVersions = new();
    /// <summary>
    /// Keyed by product major version; maps a file name without extension to its most recently
    /// written history entry.
    /// </summary>
    private readonly Dictionary<int, ReadOnlyDictionary<string, DocumentFile>> _documents = new();

    protected override bool CheckForProcess(ApplicationInfo application)
    {
        var processName = application.ProcessName;
        if (processName == null)
            return false;

        return processName.IsAnyOfIgnoringCase("Revu", "Revu.Host");
    }

    protected override DocumentInfo? GetDocumentInfo(ApplicationInfo application)
    {
        // The major version selects the history database folder, so without it no lookup is
        // possible.
        if (application.ProductMajorPart == null)
            return null;

        try
        {
            var documentName = GetDocumentName(application.WindowTitle);

            if (documentName == null)
                return null;

            RetrieveDatabase(application.ProductMajorPart.Value);

            // A trailing '*' in the title is stripped before lookup so a document with unsaved
            // changes still matches its history entry.
            var document = _documents.GetValueOrDefault(application.ProductMajorPart.Value)?.GetValueOrDefault(documentName.TrimEnd('*'));

            if (document != null)
                return GetDocumentInfo(document);

            ApplicationLog.WriteInfo($"Document '{documentName}' not found in Document Databases, attempting cache read...");

            return null;
        }
        catch (Exception ex)
        {
            ApplicationLog.WriteError(ex);
            return null;
        }
    }

    private string? GetDocumentName(string applicationWindowTitle)
    {
        var windowTitle = applicationWindowTitle;

        if (String.IsNullOrEmpty(windowTitle))
            return null;

        // The document-specific pattern is tried first; the generic pattern is only a fallback
        // when it yields nothing.
        var documentName =
            WordExtraction(RegexPatterns.BluebeamDocumentPattern, ref windowTitle) ??
            WordExtraction(RegexPatterns.ValidatedDocumentOrLocationPattern, ref windowTitle);

        return documentName;
    }

    private void RetrieveDatabase(int applicationMajorPart)
    {
        var file = new FileInfo(GetDatabasePath(applicationMajorPart));

        if (!file.Exists)
        {
            // A missing database is logged and cached as empty only once per version, so repeated
            // lookups do not flood the log.
            if (!_documents.ContainsKey(applicationMajorPart))
            {
                ApplicationLog.WriteError($"Did not find Bluebeam Revu data directory at '{file.FullName}'.");
                _documents.Add(applicationMajorPart, ReadOnlyDictionary<string, DocumentFile>.Empty);
            }

            return;
        }

        // Re-parsing is skipped only when a cached entry exists and the file's write time matches
        // the one recorded at last parse.
        if (_documents.GetValueOrDefault(applicationMajorPart) != null)
        {
            if (file.LastWriteTimeUtc == _databaseVersions.GetValueOrDefault(applicationMajorPart))
                return;
        }

        // Entries sharing a name without extension collapse to the one with the latest
        // LastWriteUtc, e.g. two "Plan" files in different folders keep only the newer.
        _documents[applicationMajorPart] = ReadDocuments(file)
            .Select(d => new KeyValuePair<string, DocumentFile>(Path.GetFileNameWithoutExtension(d.FileName), d))
            .GroupBy(d => d.Key)
            .Select(g => g.OrderByDescending(d => d.Value.LastWriteUtc).First())
            .ToReadOnlyDictionary(d => d.Key, d => d.Value);

        _databaseVersions[applicationMajorPart] = file.LastWriteTimeUtc;
    }

    private DocumentFile[] ReadDocuments(FileInfo file)
    {
        try
        {
            using var stream = file.OpenRead();
            using var binaryReader = new BinaryReader(stream, Encoding.UTF8);
            return DocumentReader.ReadDocumentRecords(binaryReader);
        }
        catch (Exception ex)
        {
            ApplicationLog.WriteError($"Error: Failed to read Bluebeam Revu Open Document History from '{file.FullName}'.", ex);
            // A read failure yields an empty array, which is still cached with the current write
            // time, so the file is not retried until it changes.
            return Array.Empty<DocumentFile>();
        }
    }

    private DocumentInfo GetDocumentInfo(DocumentFile document)
    {
        return new DocumentInfo
        {
            DocumentGroupName = document.FileName,
            DocumentName = Path.Combine(document.Directory, document.FileName),
            DocumentType = "PDF Document"
        };
    }

    private static string? WordExtraction(string pattern, ref string windowTitle)
    {
        Match? match;

        try
        {
            match = Regex.Match(windowTitle, pattern);
        }
        catch (Exception ex)
        {
            ApplicationLog.WriteError(ex);
            return null;
        }

        // The pattern must define at least one capture group; the first group's trimmed text is
        // returned.
        if (!match.Success || match.Groups.Count < 2)
        {
            return null;
        }

        return match.Groups
            .Cast<Group>()
            .Skip(1)
            .Select(g => g.ToString().Trim())
            .FirstOrDefault();
    }

    private string GetDatabasePath(int applicationMajorPart)
    {
        var appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        // The path is %AppData%\Bluebeam Software\Revu\<major version>\RecentFilesV2.db3, so each
        // major version has its own history.
        return Path.Combine(appDataFolder, $"Bluebeam Software\\Revu\\{applicationMajorPart}", "RecentFilesV2.db3");
    }
}
