using System.Reflection;
using log4net;
using Lornetec.Velopack;
using Velopack;
using Velopack.Locators;

namespace Lornetec.Sweeper.UI.Shell.Updater;

/// <summary>
/// Wraps the Velopack <see cref="UpdateManager"/> for the shell: reports the running version and
/// channel, and applies a staged update on restart.
/// </summary>
public sealed class VelopackUpdater
{
  private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

  private readonly UpdateManager _manager;
  private readonly IVelopackLocator _locator;

  public VelopackUpdater(string updateSource, IVelopackLocator locator)
  {
    _locator = locator;
    _manager = new UpdateManager(updateSource, null, locator);
  }

  /// <summary>
  /// The installed version as Velopack reports it; null when the app is not a Velopack install.
  /// </summary>
  public SemanticVersion? CurrentVersion => _manager.IsInstalled ? _manager.CurrentVersion : null;

  /// <summary>
  /// The channel the install came from; null when the app is not a Velopack install.
  /// </summary>
  public ReleaseChannel? CurrentChannel => _manager.IsInstalled ? _locator.Channel.ToReleaseChannel() : null;

  /// <summary>
  /// True when the app runs from a Velopack install, so there is an installed copy an update can
  /// replace.
  /// </summary>
  public bool IsUpdatePossible => _manager.IsInstalled;

  /// <summary>
  /// Checks the update source and downloads the newest release, staging it for <see cref="RestartApp"/>;
  /// the shared <see cref="UpdaterState"/> reports the download as in progress, then completed or
  /// failed. Does nothing when no update is possible or none is available.
  /// </summary>
  public async Task TriggerUpdate()
  {
    if (!IsUpdatePossible)
    {
      return;
    }

    var updateInfo = await _manager.CheckForUpdatesAsync().ConfigureAwait(false);
    if (updateInfo is null)
    {
      Log.Info("No update available");
      return;
    }

    Log.Info($"Downloading update {updateInfo.TargetFullRelease.Version}");
    UpdaterState.Start();
    try
    {
      await _manager.DownloadUpdatesAsync(updateInfo).ConfigureAwait(false);
    }
    catch
    {
      UpdaterState.Fail();
      throw;
    }

    UpdaterState.Complete();
  }

  /// <summary>
  /// Applies the staged update and restarts; does nothing when the app is not installed or no
  /// update is waiting.
  /// </summary>
  public void RestartApp()
  {
    var pending = _manager.IsInstalled ? _manager.UpdatePendingRestart : null;
    if (pending is null)
    {
      return;
    }

    Log.Info("Restarting app to apply update...");
    _manager.ApplyUpdatesAndRestart(pending);
  }
}
