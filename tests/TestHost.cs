using Example;

namespace Tests;

/// <summary>
/// One host for the whole test run, built as the example builds it, on a new content folder; the
/// user's application data folder is moved under it.
/// </summary>
public static class TestHost
{
    public static readonly string Root = Directory.CreateTempSubdirectory("plugins-tests").FullName;

    private static readonly Lazy<PluginHost> LazyHost = new(() =>
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppData);
        Directory.CreateDirectory(Content);
        return PluginHost.Start(Content);
    });

    public static string Content => Path.Combine(Root, "content");

    public static string AppData => Path.Combine(Root, "config");

    public static PluginHost Host => LazyHost.Value;

    /// <summary>Runs one command line and gives the lines it printed.</summary>
    public static string[] Run(string line)
    {
        var output = new StringWriter();
        Host.Execute(line, output);
        return output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>The "document: …" line of a window command.</summary>
    public static string Document(string window) => Run("window " + window)[0];
}
