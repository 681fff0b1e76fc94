namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>
    /// The Microsoft application the plug-in signs in as. The id is a placeholder: put the
    /// registered application's id here.
    /// </summary>
    public static class PluginConstants
    {
        public const string MicrosoftAppId = "APP ID GOES HERE";
        public const string MicrosoftAppRedirectUri = "http://localhost";
        public const string MicrosoftAppScope = "https://graph.microsoft.com/Calendars.Read";
    }
}
