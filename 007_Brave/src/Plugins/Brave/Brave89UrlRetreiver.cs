using ManicTime.Client.Plugins.Brave;
using Microsoft.Extensions.Logging;

namespace Plugins.Brave;

/// <summary>
/// Versions 89 to 91, read through the same address-bar path.
/// </summary>
public class Brave89UrlRetreiver : Brave88UrlRetreiver
{
    public Brave89UrlRetreiver(ILoggerFactory loggerFactory) : base(loggerFactory)
    {
    }

    protected override bool HandlesVersion(int? productMajorPart) => productMajorPart is >= 89 and <= 91;
}
