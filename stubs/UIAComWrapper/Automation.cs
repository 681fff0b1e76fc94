// Stand-in for the UIAComWrapper package (not served here): automation elements in a tree that a
// caller builds and registers for a window handle, with the members the plug-ins call.
namespace UIAComWrapper;

public sealed class ControlType
{
    public static readonly ControlType Pane = new("Pane");
    public static readonly ControlType Group = new("Group");
    public static readonly ControlType Edit = new("Edit");
    public static readonly ControlType Button = new("Button");

    private ControlType(string programmaticName) => ProgrammaticName = programmaticName;

    public string ProgrammaticName { get; }
}

public enum TreeScope { Children }

public class Condition
{
    public static readonly Condition TrueCondition = new();
}

public sealed class AutomationPattern
{
    internal AutomationPattern()
    {
    }
}

public class ValuePattern
{
    public static readonly AutomationPattern Pattern = new();

    internal ValuePattern(string value) => Current = new ValuePatternInformation { Value = value };

    public ValuePatternInformation Current { get; }

    public struct ValuePatternInformation
    {
        public string Value { get; init; }
    }
}

public class LegacyIAccessiblePattern
{
    public static readonly AutomationPattern Pattern = new();

    internal LegacyIAccessiblePattern(LegacyIAccessiblePatternInformation current) => Current = current;

    public LegacyIAccessiblePatternInformation Current { get; }

    public struct LegacyIAccessiblePatternInformation
    {
        public string Description { get; init; }
        public string DefaultAction { get; init; }
    }
}

public class AutomationElement
{
    private static readonly Dictionary<IntPtr, AutomationElement> Windows = new();
    private readonly AutomationElement[] _children;
    private readonly Dictionary<AutomationPattern, object> _patterns = new();

    /// <summary>An element; <paramref name="value"/> gives it the value pattern, and a legacy
    /// description or default action the legacy accessible pattern.</summary>
    public AutomationElement(ControlType controlType, string name = "", bool isEnabled = true, string value = null,
        string legacyDescription = null, string legacyDefaultAction = null, params AutomationElement[] children)
    {
        Current = new AutomationElementInformation { ControlType = controlType, Name = name, IsEnabled = isEnabled };
        _children = children;
        if (value != null)
            _patterns[ValuePattern.Pattern] = new ValuePattern(value);
        if (legacyDescription != null || legacyDefaultAction != null)
            _patterns[LegacyIAccessiblePattern.Pattern] = new LegacyIAccessiblePattern(new LegacyIAccessiblePattern.LegacyIAccessiblePatternInformation
            {
                Description = legacyDescription ?? "",
                DefaultAction = legacyDefaultAction ?? "",
            });
    }

    public AutomationElementInformation Current { get; }

    /// <summary>Makes <paramref name="window"/> the element of the window handle (null removes it).</summary>
    public static void Register(IntPtr windowHandle, AutomationElement window)
    {
        lock (Windows)
        {
            if (window == null)
                Windows.Remove(windowHandle);
            else
                Windows[windowHandle] = window;
        }
    }

    public static AutomationElement FromHandle(IntPtr windowHandle)
    {
        lock (Windows)
            return Windows.GetValueOrDefault(windowHandle);
    }

    public IReadOnlyList<AutomationElement> FindAll(TreeScope scope, Condition condition) => _children;

    public bool TryGetCurrentPattern(AutomationPattern pattern, out object patternObject) =>
        _patterns.TryGetValue(pattern, out patternObject);

    public struct AutomationElementInformation
    {
        public string Name { get; init; }
        public ControlType ControlType { get; init; }
        public bool IsEnabled { get; init; }
    }
}
