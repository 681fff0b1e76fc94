/*
 * Keeps a local custom rules file in place and links a settings flag to the jump-list retriever.
 * On construction it moves a rules file from the data directory to the local rules path. It then
 * writes the Resource.ij text there if no file exists, subscribes to settings changes, and applies
 * the current settings once. File errors are logged and not rethrown, so construction continues.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Plugins;

namespace Plugins.CustomTitle;

[Plugin]
public class CustomTitlePlugin : IDisposable
{
    #region Fields

    private readonly CustomTitleRetreiver _customTitleRetriever;
    private readonly JumpListRecentFileRetriever _jumpListRetriever;
    private readonly IDisposable _disposable;

    #endregion

    #region Constructors

    public CustomTitlePlugin(GlobalAppSettings appSettings, JumpListRecentFileRetriever jumpListRecentFileRetriever,
        CustomTitleRetreiver customTitleRetreiver)
    {
        _jumpListRetriever = jumpListRecentFileRetriever;
        _customTitleRetriever = customTitleRetreiver;
        // The same snapshot supplies the data directory here and the initial setting applied at
        // the end of the constructor.
        var snapshot = appSettings.GetSnapshot(null, false);
        Update(Path.Combine(snapshot.DataDir(), Resource.os), _customTitleRetriever.GetLocalRulesFilePath());
        Update(_customTitleRetriever.GetLocalRulesFilePath());
        // Later settings changes go to the bool-setting Update overload until Dispose releases
        // this subscription.
        _disposable = appSettings.SafeSubscribe<IGlobalAppSettingsSnapshot>(Update);
        Update(snapshot);
    }

    #endregion

    #region Methods

    private void Update(IGlobalAppSettingsSnapshot appSettings)
    {
        // A missing or null setting gives false, which leaves the jump-list retriever disabled.
        var inProvider = appSettings.Get<bool?>("Plugins.CustomTitle/Present in Timeline Header");
        _jumpListRetriever.SetIsEnabled(inProvider.GetValueOrDefault());
    }

    private void Update(string source, string target)
    {
        try
        {
            if (File.Exists(source))
            {
                // A source whose text equals Resource.ij is deleted instead of moved.
                if (File.ReadAllText(source) == Resource.ij)
                {
                    File.Delete(source);
                    return;
                }

                // An existing target is replaced only when its text equals Resource.ij; otherwise
                // both files stay as they are.
                if (File.Exists(target))
                {
                    if (File.ReadAllText(target) == Resource.ij)
                    {
                        File.Delete(target);
                        File.Move(source, target);
                    }
                }
                else
                {
                    EnsureDirectoryExists(target);
                    File.Move(source, target);
                }
            }
        }
        catch (Exception ex)
        {
            ApplicationLog.WriteError(ex);
        }
    }

    private void Update(string source)
    {
        try
        {
            // An existing file is never overwritten; only a missing one gets the Resource.ij text.
            if (!File.Exists(source))
            {
                EnsureDirectoryExists(source);
                File.WriteAllText(source, Resource.ij);
                ApplicationLog.WriteInfo("[{0}] Custom Rules file not found, creating one.", source);
            }
        }
        catch (Exception ex)
        {
            ApplicationLog.WriteError(ex);
        }
    }

    private static void EnsureDirectoryExists(string filePath)
    {
        var directory = Path.GetDirectoryName(filePath);

        // GetDirectoryName returns null for a root path, and then nothing is created.
        if (directory is not null && !Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
    }

    public void Dispose()
    {
        _disposable.Dispose();
        _customTitleRetriever.Dispose();
    }

    #endregion
}
