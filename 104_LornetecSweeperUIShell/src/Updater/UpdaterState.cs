/*
 * Tracks one update run for the whole process. Start raises the in-progress flag and clears the
 * staged flag. Complete lowers the in-progress flag, marks an update as staged and raises
 * UpdateFinished. Fail lowers the flag without marking anything staged. A call that finds the flag
 * already in the target state returns without logging or raising events.
 */
using System;
using System.Reflection;
using System.Threading;
using log4net;

namespace Lornetec.Sweeper.UI.Shell.Updater;

public static class UpdaterState
{
  private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

  private static int _inProgress;
  private static bool _hasCompleted;

  public static bool IsUpdateInProgress => Volatile.Read(ref _inProgress) != 0;
  public static bool HasStagedUpdate => _hasCompleted;

  public static event EventHandler<UpdateStateChangedEventArgs>? UpdateStateChanged;

  public static event EventHandler? UpdateFinished;

  public static void Start()
  {
    // Exchange returns the previous value, so only the call that flips 0 to 1 proceeds; a
    // concurrent or repeated Start returns here.
    if (Interlocked.Exchange(ref _inProgress, 1) == 1)
    {
      return;
    }

    _hasCompleted = false;
    Log.Info("IsUpdateInProgress: true");
    UpdateStateChanged?.Invoke(null, new UpdateStateChangedEventArgs(true));
  }

  public static void Complete()
  {
    if (Interlocked.Exchange(ref _inProgress, 0) == 0)
    {
      return;
    }

    Log.Info("IsUpdateInProgress: false");
    UpdateStateChanged?.Invoke(null, new UpdateStateChangedEventArgs(false));
    // Set after UpdateStateChanged fires, so those handlers still read HasStagedUpdate as false,
    // while UpdateFinished handlers read true.
    _hasCompleted = true;
    UpdateFinished?.Invoke(null, EventArgs.Empty);
  }

  public static void Fail()
  {
    if (Interlocked.Exchange(ref _inProgress, 0) == 0)
    {
      return;
    }

    Log.Info("IsUpdateInProgress: false");
    UpdateStateChanged?.Invoke(null, new UpdateStateChangedEventArgs(false));
  }
}

public class UpdateStateChangedEventArgs : EventArgs
{
  public bool IsInProgress { get; }

  public UpdateStateChangedEventArgs(bool inProgress)
  {
    IsInProgress = inProgress;
  }
}
