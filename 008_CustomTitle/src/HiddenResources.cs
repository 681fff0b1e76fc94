using System;

// The hidden string and value tables of this part. They are not decoded here: they hold no values
// and say so when called.
internal static class Resource
{
    public static string os => throw NoValues();

    public static string ij => throw NoValues();

    internal static InvalidOperationException NoValues() =>
        new("The hidden resource tables hold no values in this build.");
}

internal static class ResourceReader
{
    public static int GetInt(int index) => throw Resource.NoValues();
}

internal static class StringDecoder
{
    public static string GetString(int index) => throw Resource.NoValues();
}
