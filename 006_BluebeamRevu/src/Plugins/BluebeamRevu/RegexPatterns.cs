namespace Plugins.BluebeamRevu;

internal static class RegexPatterns
{
    /// <summary>
    /// "Plan.pdf - Bluebeam Revu x64" or "Plan.pdf* - …": the document name without its extension.
    /// </summary>
    public const string BluebeamDocumentPattern = @"^(.+)\.\w+\*?\s+-\s+.+$";

    /// <summary>
    /// The fallback: the part of a "NAME - APPLICATION" title before the dash.
    /// </summary>
    public const string ValidatedDocumentOrLocationPattern = @"^(.+?)\s+-\s+[^-]+$";
}
