using ManicTime.Client.Plugins.Brave;
using Microsoft.Extensions.Logging;

namespace Plugins.Brave;

/// <summary>
/// Versions 70 and later, judged by the same title and profile-button rules.
/// </summary>
public class Brave70ApplicationStatusProvider : BraveApplicationStatusProvider
{
    public Brave70ApplicationStatusProvider(ILoggerFactory loggerFactory) : base(loggerFactory)
    {
    }

    protected override bool HandlesVersion(int? productMajorPart) => productMajorPart >= 70;
}
