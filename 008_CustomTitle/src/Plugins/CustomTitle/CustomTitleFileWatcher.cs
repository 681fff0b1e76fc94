/*
 * Watches a single file and raises Changed when it is changed, created, deleted or renamed, or
 * when its containing directory is renamed. Two FileSystemWatchers are rooted at the parent of the
 * file's directory, so a rename of the directory itself is visible. Nothing is watched until Start
 * is called, and Start can be called repeatedly. Start, Stop and the change handler share syncRoot
 * so that watchers are not replaced while events are being checked.
 */
using System;
using System.IO;

using Finkit.ManicTime.Shared.Logging;
namespace Plugins.CustomTitle;

public class CustomTitleFileWatcher
{
	private readonly object syncRoot;
	private FileSystemWatcher fileWatcher;
	private FileSystemWatcher directoryWatcher;
	private readonly string filePath;
	private readonly string fileName;
	private readonly string directoryPath;
	private readonly string parentDirectoryPath;

	public event EventHandler Changed;

	public CustomTitleFileWatcher(string path)
	{
		syncRoot = new object();
		// An empty handler lets RaiseChanged invoke the event without a null check.
		Changed = delegate
		{
		};
		filePath = path;
		directoryPath = Path.GetDirectoryName(path);
		// If the file sits directly in a root directory, this is null, the watcher constructor in
		// Start throws, and the error is only logged.
		parentDirectoryPath = Path.GetDirectoryName(directoryPath);
		fileName = Path.GetFileName(path);
	}

	public void Start()
	{
		lock (syncRoot)
		{
			try
			{
				// Disposes any earlier watchers first, so repeated Start calls never stack
				// handlers.
				Stop();
				// The name filter with subdirectories also matches same-named files in sibling
				// folders; OnFileSystemChanged narrows this down to the exact path.
				fileWatcher = new FileSystemWatcher(parentDirectoryPath, fileName);
				fileWatcher.Changed += OnFileSystemChanged;
				fileWatcher.Created += OnFileSystemChanged;
				fileWatcher.Deleted += OnFileSystemChanged;
				fileWatcher.Renamed += OnRenamed;
				fileWatcher.IncludeSubdirectories = true;
				fileWatcher.EnableRaisingEvents = true;
				// No filter, so renames of directories are reported as well.
				directoryWatcher = new FileSystemWatcher(parentDirectoryPath);
				directoryWatcher.Renamed += OnRenamed;
				directoryWatcher.IncludeSubdirectories = true;
				directoryWatcher.EnableRaisingEvents = true;
			}
			catch (Exception ex)
			{
				ApplicationLog.WriteError(ex);
			}
		}
	}

	public void Stop()
	{
		lock (syncRoot)
		{
			if (fileWatcher != null)
			{
				fileWatcher.EnableRaisingEvents = false;
				fileWatcher.Changed -= OnFileSystemChanged;
				fileWatcher.Created -= OnFileSystemChanged;
				fileWatcher.Deleted -= OnFileSystemChanged;
				fileWatcher.Renamed -= OnRenamed;
				fileWatcher.Dispose();
				fileWatcher = null;
			}
			if (directoryWatcher != null)
			{
				directoryWatcher.EnableRaisingEvents = false;
				directoryWatcher.Renamed -= OnRenamed;
				directoryWatcher.Dispose();
				directoryWatcher = null;
			}
		}
	}

	private void OnFileSystemChanged(object sender, FileSystemEventArgs e)
	{
		lock (syncRoot)
		{
			// A null fileWatcher means Stop already ran, so late events are dropped. The
			// comparison ignores case.
			if (fileWatcher != null && string.Compare(e.FullPath, filePath, StringComparison.OrdinalIgnoreCase) == 0)
			{
				RaiseChanged();
			}
		}
	}

	private void OnRenamed(object sender, RenamedEventArgs e)
	{
		// The watched directory was renamed away, but the file is reported only if it exists under
		// the new name.
		if (string.Compare(e.OldFullPath, directoryPath, StringComparison.OrdinalIgnoreCase) == 0 && File.Exists(Path.Combine(e.FullPath, fileName)))
		{
			RaiseChanged();
			return;
		}
		// Another directory was renamed into the watched directory's path and now holds the file.
		if (string.Compare(e.FullPath, directoryPath, StringComparison.OrdinalIgnoreCase) == 0 && File.Exists(Path.Combine(e.FullPath, fileName)))
		{
			RaiseChanged();
			return;
		}
		// The file renamed away, or another file (an editor's saved copy) renamed onto it.
		if (string.Compare(e.OldFullPath, filePath, StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(e.FullPath, filePath, StringComparison.OrdinalIgnoreCase) == 0)
		{
			RaiseChanged();
		}
	}

	private void RaiseChanged()
	{
		Changed(this, EventArgs.Empty);
	}

}
