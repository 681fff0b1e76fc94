using Microsoft.Extensions.Logging;
using UIAComWrapper;

namespace Plugins.Common;

/// <summary>
/// One step of an automation path: the first child of the control type that passes the test (no
/// test: any child of that type).
/// </summary>
public class AutomationNodeRule
{
    public AutomationNodeRule(ControlType controlType, Func<AutomationElement, bool>? test)
    {
        ControlType = controlType;
        Test = test;
    }

    public ControlType ControlType { get; }

    public Func<AutomationElement, bool>? Test { get; }

    public bool Matches(AutomationElement element) =>
        element.Current.ControlType == ControlType && (Test == null || Test(element));
}

/// <summary>
/// A path of automation elements from a window down, rule by rule. A path that cannot be followed
/// gives false or null; when <c>logFailures</c> is set, the failure is logged.
/// </summary>
public class AutomationPath
{
    private readonly AutomationNodeRule[] _rules;
    private readonly ILogger _logger;
    private readonly bool _logFailures;

    public AutomationPath(AutomationNodeRule[] rules, ILogger logger, bool logFailures)
    {
        _rules = rules;
        _logger = logger;
        _logFailures = logFailures;
    }

    public bool TestPath(IntPtr windowHandle) => Follow(windowHandle) != null;

    public string? GetTextValue(IntPtr windowHandle) =>
        Follow(windowHandle)?.TryExtractPattern<ValuePattern>(ValuePattern.Pattern)?.Current.Value;

    public string? GetNameValue(IntPtr windowHandle) => Follow(windowHandle)?.Current.Name;

    private AutomationElement? Follow(IntPtr windowHandle)
    {
        try
        {
            var element = AutomationElement.FromHandle(windowHandle);
            var step = 0;
            for (; step < _rules.Length && element != null; step++)
                element = element.FindAll(TreeScope.Children, Condition.TrueCondition).FirstOrDefault(_rules[step].Matches);
            if (element == null && _logFailures)
                _logger.LogWarning("Automation path of window {WindowHandle} stops at step {Step} (0: the window).", windowHandle, step);

            return element;
        }
        catch (Exception e)
        {
            if (_logFailures)
                _logger.LogError(e, "Automation path of window {WindowHandle} failed.", windowHandle);
            return null;
        }
    }
}

public static class AutomationElementExtensions
{
    /// <summary>The element's pattern, or null when it has none.</summary>
    public static T? TryExtractPattern<T>(this AutomationElement element, AutomationPattern pattern) where T : class =>
        element.TryGetCurrentPattern(pattern, out var patternObject) ? patternObject as T : null;
}
