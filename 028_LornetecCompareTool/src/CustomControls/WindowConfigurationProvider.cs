/*
 * Builds the window title from the license tier and the release channel. Pro licenses get the
 * legal title and other tiers get the public one. Any channel other than Win has its user-friendly
 * name appended.
 */
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.Updater;
using Lornetec.Culture;
using Lornetec.Licensing.Validation;
using Lornetec.Velopack;

namespace Lornetec.CompareTool.CustomControls;

public class WindowConfigurationProvider : IWindowConfigurationProvider
{
    private readonly IOfflineLicenseValidator licenseValidator;
    private static readonly string LegalWindowTitle = Shared.LornetecLegal;
    private static readonly string PublicWindowTitle = Shared.Lornetec;

    public WindowConfigurationProvider(IOfflineLicenseValidator licenseValidator)
    {
        this.licenseValidator = licenseValidator;
    }

    /// <summary>
    /// Validates the license on every read, so each WindowTitle access runs validation again.
    /// </summary>
    private string BaseWindowTitle => licenseValidator.Validate().Tier == LicenseTier.Pro
        ? LegalWindowTitle
        : PublicWindowTitle;

    public string WindowTitle => GetWindowTitle() ?? "";

    private string? GetWindowTitle()
    {
        if (VersionProvider.CurrentReleaseChannel == Velopack.ReleaseChannel.Win)
        {
            return BaseWindowTitle;
        }

        // For example, a channel whose friendly name is "X" gives "<base title> - X".
        return $"{BaseWindowTitle} - {UpdaterHelper.UserFriendlyNameDictionary[VersionProvider.CurrentReleaseChannel]}";
    }
}
