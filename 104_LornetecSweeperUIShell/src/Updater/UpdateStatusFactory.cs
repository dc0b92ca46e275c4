using System;
using Autofac;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.Sweeper.UI.Shell.Platform;
using Lornetec.Velopack;
using Velopack;

namespace Lornetec.Sweeper.UI.Shell.Updater;

/// <summary>
/// Composes the <see cref="UpdateStatusDto"/> the renderer's update UI renders from.
/// </summary>
internal static class UpdateStatusFactory
{
  /// <summary>
  /// Builds the status envelope from current updater state: running version/channel and
  /// the update-in-progress / staged flags. Never triggers a check.
  /// </summary>
  internal static UpdateStatusDto Build(VelopackUpdater? updater)
  {
    return Build(updater, ResolveMsiInstall());
  }

  /// <summary>
  /// Overload for callers that supply the MSI-install descriptor directly rather
  /// than resolving it from the shell container.
  /// </summary>
  internal static UpdateStatusDto Build(VelopackUpdater? updater, IMsiInstallInfo? msiInstall)
  {
    var status = new UpdateStatusDto
    {
      // Both flags read the shared UpdaterState and are only reported when an updater exists.
      IsUpdateInProgress = updater is not null && UpdaterState.IsUpdateInProgress,
      HasStagedUpdate = updater is not null && UpdaterState.HasStagedUpdate,

      // Version and channel come from the updater when it knows them, otherwise from the
      // MSI-install descriptor.
      CurrentVersion = updater?.CurrentVersion is { } currentVersion
        ? ChannelHelper.FormatVersion(currentVersion, updater.CurrentChannel ?? ReleaseChannel.Win)
        : msiInstall?.Version,
      CurrentChannel = updater?.CurrentChannel?.ToWireString() ?? msiInstall?.Channel,
      AvailableVersion = null,
    };
    return status;
  }

  // Normalised "major.minor.patch"; any fourth version part is dropped.
  internal static string ToNormalizedVersionString(Version version)
  {
    return new SemanticVersion(version.Major, version.Minor, Math.Max(version.Build, 0), string.Empty, "")
      .ToNormalizedString();
  }

  private static IMsiInstallInfo? ResolveMsiInstall()
  {
    var container = ShellServices.Container;
    return container is not null && container.TryResolve<IMsiInstallInfo>(out var msi) ? msi : null;
  }
}
