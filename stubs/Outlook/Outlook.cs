// Stand-in for the running Outlook application: the few objects the Outlook calendar importer
// reads (the MAPI namespace, its folders and their appointments). A caller builds them and
// registers the application with MarshalEx under "Outlook.Application".
namespace Microsoft.Office.Interop.Outlook;

public class Application
{
    public NameSpace Session { get; } = new();

    public NameSpace GetNamespace(string type) => Session;
}

public class NameSpace
{
    /// <summary>The root folder of each store.</summary>
    public List<MAPIFolder> Folders { get; } = new();

    public MAPIFolder GetFolderFromID(string entryId) =>
        Folders.SelectMany(Flatten).FirstOrDefault(folder => folder.EntryID == entryId)
        ?? throw new ArgumentException($"No folder has the id '{entryId}'.");

    private static IEnumerable<MAPIFolder> Flatten(MAPIFolder folder) => folder.Folders.SelectMany(Flatten).Prepend(folder);
}

public class MAPIFolder
{
    /// <summary>The item type of a calendar folder (olAppointmentItem).</summary>
    public const int AppointmentItemType = 1;

    public string Name { get; set; }
    public string EntryID { get; set; } = Guid.NewGuid().ToString("N");
    public int DefaultItemType { get; set; }
    public List<MAPIFolder> Folders { get; } = new();
    public List<AppointmentItem> Items { get; } = new();
}

public class AppointmentItem
{
    public string EntryID { get; set; } = Guid.NewGuid().ToString("N");
    public string Subject { get; set; }
    public string Location { get; set; }
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public bool AllDayEvent { get; set; }

    /// <summary>The category names, separated by commas.</summary>
    public string Categories { get; set; }
}
