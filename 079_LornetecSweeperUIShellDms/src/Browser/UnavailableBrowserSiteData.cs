using log4net;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lornetec.Sweeper.UI.Shell.Dms.Browser;

/// <summary>
/// The clear used where no hidden browser window is registered: it clears
/// nothing.
/// </summary>
internal sealed class UnavailableBrowserSiteData : IBrowserSiteData
{
    private static readonly ILog s_logger =
        LogManager.GetLogger(typeof(UnavailableBrowserSiteData));

    /// <inheritdoc />
    public Task<int> ClearAsync(IReadOnlyCollection<string> origins)
    {
        s_logger.Warn(
            "Site-data clear unavailable: this head registers no hidden "
            + "browser window.");

        // Always 0, so callers see this the same as a clear where nothing was confirmed.
        return Task.FromResult(0);
    }
}
