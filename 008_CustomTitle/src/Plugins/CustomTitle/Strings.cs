namespace Plugins.CustomTitle;

public static class Strings
{
    public const string CustomTitleRulesFileName = "CustomTitleRules.tsv";
    public const string CustomTitleCommonRulesFileName = "CustomTitleCommonRules.tsv";
    public const string DocumentTypeFileName = "FileName";
    public const string TsvComment = "#";
}
