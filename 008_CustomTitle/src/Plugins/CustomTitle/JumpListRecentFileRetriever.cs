using Finkit.ManicTime.Shared.Logging;
using JumpList.Automatic;

namespace Plugins.CustomTitle;

/// <summary>
/// Finds a document's full path in the user's recent-file jump lists. Each list read is kept with
/// its file's write time, so an unchanged file is not read again.
/// </summary>
public class JumpListRecentFileRetriever
{
    private readonly Dictionary<string, AutomaticDestinationWithTimestamp> destinations = new();

    public bool IsEnabled { get; private set; }

    public void SetIsEnabled(bool isEnabled)
    {
        IsEnabled = isEnabled;
    }

    /// <summary>
    /// The path of the most recent entry whose file name is <paramref name="documentName"/>, and
    /// whether there was a list to search. <paramref name="processId"/> is the running application
    /// whose lists are meant; the lists are not told apart by application here, so every list of
    /// the user is searched.
    /// </summary>
    public (string? filePath, bool wasFileFound) GetRecentFilePathDocument(string documentName, int processId)
    {
        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "Microsoft", "Windows", "Recent", "AutomaticDestinations");
        var files = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.automaticDestinations-ms") : [];
        if (files.Length == 0)
            return (null, false);

        var entry = files.Select(Read)
            .Where(destination => destination != null)
            .SelectMany(destination => destination!.DestListEntries)
            .Where(e => string.Equals(e.Path.Split('\\', '/').Last(), documentName, StringComparison.OrdinalIgnoreCase))
            .MaxBy(e => e.LastModified);
        return (entry?.Path, true);
    }

    private AutomaticDestination? Read(string file)
    {
        var timestamp = File.GetLastWriteTimeUtc(file);
        lock (destinations)
        {
            if (destinations.TryGetValue(file, out var read) && read.Timestamp == timestamp)
                return read.AutomaticDestination;

            try
            {
                var destination = AutomaticDestination.Load(file);
                destinations[file] = new AutomaticDestinationWithTimestamp(destination, timestamp);
                return destination;
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError($"Failed to read jump list '{file}'.", ex);
                return null;
            }
        }
    }
}
