using System;
using System.Text;
using ManicTime.Client.Tracker.Win;

internal static class BraveHelpers
{
    public static bool IsBraveProcess(this string processName)
    {
        // Matches the process name exactly, ignoring case, so "Brave" matches but "brave.exe" does
        // not.
        return string.Equals(processName, "brave", StringComparison.OrdinalIgnoreCase);
    }

    public static Uri ParseUri(this string address)
    {
        if (address == null)
            return null;

        Uri uri;

        try
        {
            // An absolute URI without a host, such as a file or mailto form, falls through to the
            // prefix attempt.
            if (Uri.TryCreate(address, UriKind.Absolute, out uri))
                if (String.IsNullOrEmpty(uri.Host) == false)
                    return uri;

            // Add http:// prefix for domain names that browsers automatically put prefixes to.
            if (address.Contains(".com") || address.Contains(".org") ||
                address.Contains(".net"))
                if (Uri.TryCreate(@"http://" + address, UriKind.Absolute, out uri))
                    return uri;
        }
        catch
        {
            return null;
        }

        return null;
    }

    public static string GetWindowTitle(IntPtr windowHandle)
    {
        // Adds one to the length to leave room for the terminating null character.
        var text = new StringBuilder(WindowsFunctions.GetWindowTextLength(windowHandle) + 1);
        if (WindowsFunctions.GetWindowText(windowHandle, text, text.Capacity) != 0)
            return text.ToString();
        else
            return null;
    }
}
