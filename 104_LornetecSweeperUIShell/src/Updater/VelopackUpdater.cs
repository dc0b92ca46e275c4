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
