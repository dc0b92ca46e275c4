using System.Configuration;
using System.Runtime.Versioning;
using Lornetec.Sweeper.UI.Setup;
using Lornetec.Sweeper.UI.Shell.Platform;
using Lornetec.Velopack;

namespace Lornetec.Sweeper.UI.Shell.Windows.Updater;

/// <summary>
/// GA.2 – values surfaced in the About dialog for the Windows MSI channel. Both are <c>null</c>
/// for the Velopack build, which the dialog leaves blank. Everything else (install location,
/// auto-update, support) is resolved generically by the dialog itself.
///
/// The version is the release the install actually carries, recorded at package build (MSI
/// ProductVersion → <c>AppVersion</c> via <c>SetupShared.ReadAppVersion</c>) — never the
/// ApplicationDirectory-derived value, which the MSI leaves the directory property unset. The
/// channel is the MSI's own <c>ReleaseChannel</c> app setting.
/// </summary>
[SupportedOSPlatform("windows")]
internal sealed class MsiInstallInfo : IMsiInstallInfo
{
	public string? Version
	{
		get
		{
			// Null for any non-MSI installer; the About dialog leaves the field blank then.
			if (AppInstall.AppInstaller != AppInstall.InstallerType.Msi) return null;

			return global::Lornetec.Sweeper.UI.Shell.Updater.UpdateStatusFactory.ToNormalizedVersionString(AppInstall.AppVersion);
		}
	}

	public string? Channel
	{
		get
		{
			// Same gate as Version, so both values are either present together or null together.
			if (AppInstall.AppInstaller != AppInstall.InstallerType.Msi) return null;

			// MSI-branded ID, to match the ID the user first enrolled from and the one confirmed
			// in the About dialog UI.
			return ChannelHelper.ParseChannelOrDefault(ConfigurationManager.AppSettings[nameof(ReleaseChannel)], ReleaseChannel.Msi).ToWireString();
		}
	}
}
