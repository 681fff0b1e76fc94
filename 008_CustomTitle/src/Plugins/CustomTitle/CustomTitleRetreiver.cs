using System.Text;
using System.Text.RegularExpressions;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Helpers;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using static Plugins.CustomTitle.Strings;

namespace Plugins.CustomTitle;

[DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.DoNotCache, CallOrder = 11)]
public class CustomTitleRetreiver : IDocumentRetreiver, IDisposable
{
    private readonly string commonRulesDir;

    private string? localRulesFilePath;
    private string? commonRulesFilePath;
    private WindowRule[]? cachedRules;

    private string LocalFileRulesReloadFilePath
    {
        get
        {
            // Reading the local path the first time also starts the file watcher. Only the local
            // file is watched, so edits to the common file take effect only when the local file
            // changes.
            if (localRulesFilePath == null)
            {
                localRulesFilePath = GetLocalRulesFilePath();
                StartWatching();
            }

            return localRulesFilePath;
        }
    }

    private string CommonRulesReloadFilePath => commonRulesFilePath ??= GetCommonRulesFilePath();

    private readonly string localRulesDir;
    private readonly JumpListRecentFileRetriever jumpListRecentFileRetriever;
    private readonly RecentFileCache recentFileCache;

    private CustomTitleFileWatcher? watcher;

    public string GetCommonRulesFilePath()
    {
        return Path.Combine(commonRulesDir, CustomTitleCommonRulesFileName);
    }

    public string GetLocalRulesFilePath()
    {
        return Path.Combine(localRulesDir, CustomTitleRulesFileName);
    }

    private WindowRule[]? Rules
    {
        // Rules load lazily on first use and again after the watcher clears the cache. Local rules
        // come first, so when both files match a process, the local rule wins. Union drops
        // duplicates by reference only, and a new WindowRule per line never repeats, so identical
        // lines in both files all stay.
        get => cachedRules ??= ParseRules(LocalFileRulesReloadFilePath).Union(ParseRules(CommonRulesReloadFilePath)).ToArray();
    }

    private readonly object lockObj = new object();

    public CustomTitleRetreiver(string commonRulesDir, string localRulesDir, JumpListRecentFileRetriever jumpListRecentFileRetriever)
    {
        this.commonRulesDir = commonRulesDir;
        this.localRulesDir = localRulesDir;
        this.jumpListRecentFileRetriever = jumpListRecentFileRetriever;

        recentFileCache = new RecentFileCache();
    }

    public DocumentInfo? GetDocument(ApplicationInfo application)
    {
        lock (lockObj)
        {
            if (Rules != null)
            {
                // Cached results from the recent-file cache are checked before any rule is
                // evaluated.
                DocumentInfo? cached = recentFileCache.GetOrClearFromCache(application);
                if (cached != null)
                {
                    return cached;
                }

                foreach (var rule in Rules.Where(r => string.Equals(application.ProcessName, r.ProcessName, StringComparison.OrdinalIgnoreCase)))
                {
                    string documentGroupName = "";
                    string documentName = "";

                    if (rule.TitleReplacement != null)
                    {
                        // With a replacement, the output is the whole title after substitution,
                        // not just the matched part. A rule whose pattern does not match is
                        // skipped, and the next rule for the process is tried.
                        if (!TryGetResultFromMatchGroup(application.WindowTitle, rule.TitlePattern, rule.TitleReplacement, out var result))
                        {
                            continue;
                        }

                        documentGroupName = result;
                    }
                    else
                    {
                        var matches = Regex.Match(application.WindowTitle, rule.TitlePattern);
                        // Without a replacement, the first non-empty capture group, trimmed, is
                        // used. If nothing matches, the name stays empty and the rule does not
                        // return a result.
                        if (matches.Success && matches.Groups.Count >= 2)
                        {
                            // Go from the first detected group as 0 = whole string matches
                            for (int i = 1; i < matches.Groups.Count; i++)
                            {
                                documentGroupName = matches.Groups[i].ToString().Trim();
                                if (!string.IsNullOrEmpty(documentGroupName))
                                {
                                    break;
                                }
                            }
                        }
                    }

                    if (rule.DocumentPattern != null)
                    {
                        if (rule.DocumentReplacement != null)
                        {
                            if (!TryGetResultFromMatchGroup(application.WindowTitle, rule.DocumentPattern, rule.DocumentReplacement, out var documentName2))
                            {
                                continue;
                            }

                            documentName = documentName2;
                        }
                        else
                        {
                            var matches = Regex.Match(application.WindowTitle, rule.DocumentPattern);
                            if (matches.Success && matches.Groups.Count >= 2)
                            {
                                // Go from the first detected group as 0 = whole string matches
                                for (int i = 1; i < matches.Groups.Count; i++)
                                {
                                    documentName = matches.Groups[i].ToString().Trim();
                                    if (!string.IsNullOrEmpty(documentName))
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // With no document pattern, the document name is the same as the group
                        // name.
                        documentName = documentGroupName;
                    }

                    // A rule yields a result only when the group name is non-empty. Otherwise the
                    // loop goes on to the next rule.
                    if (!string.IsNullOrEmpty(documentGroupName))
                    {
                        if (jumpListRecentFileRetriever.IsEnabled)
                        {
                            // The jump-list lookup requires a process id and throws if ProcessId
                            // is null.
                            var (filePath, wasFileFound) = jumpListRecentFileRetriever.GetRecentFilePathDocument(documentGroupName, application.ProcessId!.Value);
                            var result = new DocumentInfo()
                            {
                                DocumentGroupName = documentGroupName,
                                DocumentName = filePath ?? documentName,
                                DocumentType = DocumentTypeFileName
                            };

                            if (wasFileFound)
                            {
                                // A result is cached when a file path was found, or when the retry
                                // limit for the jump-list lookup is exceeded. Until then the
                                // lookup repeats on each call.
                                if (filePath != null || recentFileCache.CheckJumpListFileRetryExceeded(true))
                                {
                                    recentFileCache.Cache(application, result);
                                }
                            }

                            return result;
                        }
                        else
                        {
                            var result = new DocumentInfo()
                            {
                                DocumentGroupName = documentGroupName,
                                DocumentName = documentName,
                                DocumentType = DocumentTypeFileName,
                            };
                            recentFileCache.Cache(application, result);

                            return result;
                        }
                    }
                }
            }

            return null;
        }
    }

    /// <summary>
    /// The return value tells whether the pattern matched at least once. For example, "Doc -
    /// Editor" with pattern "(.*) - Editor" and replacement "$1" gives "Doc" and true.
    /// </summary>
    private bool TryGetResultFromMatchGroup(string windowTitle, string pattern, string replacement, out string result)
    {
        int replaceCount = 0;
        result = Regex.Replace(windowTitle, pattern, (match) =>
        {
            replaceCount++;
            return match.Result(replacement);
        });
        return replaceCount > 0;
    }

    public void Dispose()
    {
        lock (lockObj)
        {
            StopWatching();
        }
    }

    private void StartWatching()
    {
        try
        {
            // This drops any earlier watcher first, so only one watcher ever raises
            // RulesFileChanged.
            StopWatching();

            // This calls the property getter while localRulesFilePath is already set, so it does
            // not re-enter StartWatching.
            watcher = new CustomTitleFileWatcher(LocalFileRulesReloadFilePath);
            watcher.Changed += RulesFileChanged;
            watcher.Start();
        }
        catch (Exception ex)
        {
            ApplicationLog.WriteError(ex);
        }
    }

    private void StopWatching()
    {
        if (watcher != null)
        {
            watcher.Changed -= RulesFileChanged;
            watcher.Stop();
            watcher = null;
        }
    }

    private void RulesFileChanged(object? sender, EventArgs e)
    {
        lock (lockObj)
        {
            // This runs on the watcher's thread. Taking the lock means it cannot clear the rules
            // while GetDocument is part way through using them.
            cachedRules = null;
            recentFileCache.Clear();
        }
    }

    private static WindowRule[] ParseRules(string path)
    {
        try
        {
            string content = "";
            IOHelper.PerformIOActionWithRetry(() =>
            {
                if (File.Exists(path))
                {
                    content = File.ReadAllText(path, Encoding.UTF8);
                }
            });
            // Lines are split on Environment.NewLine, so a file with other line endings reads as
            // one line. Comment lines are skipped, as are lines where the tab is missing or comes
            // first, which would leave no process name.
            return content.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)
                .Where(line => !line.StartsWith(TsvComment) && line.IndexOfAny(new[] { '\t' }) > 0)
                .Select(line => line.Split('\t', StringSplitOptions.None))
                .Select(fields => new WindowRule
                {
                    ProcessName = fields[0].Trim(),
                    TitlePattern = fields[1].Trim(),
                    DocumentPattern = GetField(fields, 2),
                    TitleReplacement = GetField(fields, 7),
                    DocumentReplacement = GetField(fields, 6),
                })
                .ToArray();
        }
        catch (Exception ex)
        {
            ApplicationLog.WriteError(ex);

            // A parse or IO failure yields no rules rather than throwing. Because the result is
            // cached, it stays empty until the file changes.
            return new WindowRule[0];
        }
    }

    internal static string? GetField(string[] fields, int i)
    {
        if (fields.Length <= i)
        {
            return null;
        }
        var value = fields[i]?.Trim();
        if (value == null || string.IsNullOrEmpty(value))
        {
            return null;
        }
        return value;
    }

    private class WindowRule
    {
        public string ProcessName { get; set; } = "";

        public string TitlePattern { get; set; } = "";

        public string? DocumentPattern { get; set; }

        public string? TitleReplacement { get; set; }

        public string? DocumentReplacement { get; set; }
    }
}
