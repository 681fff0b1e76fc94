namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>
    /// A calendar folder the timeline shows, with the colour of its group.
    /// </summary>
    public class OutlookCalendar
    {
        public string Name { get; set; }
        public string OutlookCalendarId { get; set; }
        public int Color { get; set; }
    }
}
