using ManicTime.Client.Plugins.Brave;
using Microsoft.Extensions.Logging;

namespace Plugins.Brave;

/// <summary>
/// Versions 92 and later, read through the same address-bar path.
/// </summary>
public class Brave92UrlRetreiver : Brave88UrlRetreiver
{
    public Brave92UrlRetreiver(ILoggerFactory loggerFactory) : base(loggerFactory)
    {
    }

    protected override bool HandlesVersion(int? productMajorPart) => productMajorPart >= 92;
}
