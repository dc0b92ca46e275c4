using System;
using System.Threading;
using log4net;

namespace Lornetec.CompareTool.Updater;

/// <summary>
/// Tracks the lifecycle of an auto-update (both the periodic silent check and launches triggered
/// manually), including outcomes that are not surfaced elsewhere — e.g. a silent update that fails.
/// </summary>
public static class UpdaterState
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(UpdaterState));
    /// <summary>
    /// An int instead of a bool so Interlocked.Exchange can claim and release it atomically: 1
    /// means in progress, 0 means idle.
    /// </summary>
    private static int isUpdateInProgress;
    private static bool hasStagedUpdate;
        
    /// <summary>
    /// Whether a silent (background) auto-update check or installation is currently active
    /// </summary>
    public static bool IsUpdateInProgress => Volatile.Read(ref isUpdateInProgress) != 0;
    
    /// <summary>
    /// Set when a new update is already downloaded and just needs a restart to apply it
    /// </summary>
    public static bool HasStagedUpdate => hasStagedUpdate;

    /// <summary>
    /// Raised when <see cref="IsUpdateInProgress"/> changes
    /// </summary>
    public static event EventHandler<UpdateStateChangedEventArgs> UpdateStateChanged;

    /// <summary>
    /// Raised when update is finished (there is downloaded and ready to install
    /// </summary>
    public static event EventHandler UpdateFinished;

    /// <summary>
    /// Raised when there is no update available after check for the update
    /// </summary>
    public static event EventHandler NoUpdateAvailable;

    /// <summary>
    /// Raised when update failed (en explicit failure, like in the updater, not just a exception)
    /// </summary>
    public static event EventHandler  UpdateFailedExplicit;

    public static void Start()
    {
        // A second Start while one is already running does nothing and raises no event.
        if (Interlocked.Exchange(ref isUpdateInProgress, 1) == 1)
        {
            return;
        }
        hasStagedUpdate = false;
        UpdaterState.Log.Info("IsUpdateInProgress: true");
        UpdateStateChanged?.Invoke(null, new UpdateStateChangedEventArgs(true));
    }

    public static void Complete()
    {
        // Complete, Fail and NoUpdate all race on the same flag, so only the first of them after a
        // Start takes effect.
        if (Interlocked.Exchange(ref isUpdateInProgress, 0) == 0)
        {
            return;
        }

        UpdaterState.Log.Info("IsUpdateInProgress: false");
        UpdateStateChanged?.Invoke(null, new UpdateStateChangedEventArgs(false));
        // The flag is set only after the state-change handlers have run, so those handlers still
        // see the old HasStagedUpdate value.
        hasStagedUpdate = true;
        UpdateFinished?.Invoke(null, EventArgs.Empty);
    }

    public static void Fail()
    {
        if (Interlocked.Exchange(ref isUpdateInProgress, 0) == 0)
        {
            return;
        }

        UpdaterState.Log.Info("IsUpdateInProgress: false (failed)");
        UpdateStateChanged?.Invoke(null, new UpdateStateChangedEventArgs(false));
        UpdateFailedExplicit?.Invoke(null, EventArgs.Empty);
    }

    public static void NoUpdate()
    {
        if (Interlocked.Exchange(ref isUpdateInProgress, 0) == 0)
        {
            return;
        }

        UpdaterState.Log.Info("IsUpdateInProgress: false (no update available)");
        UpdateStateChanged?.Invoke(null, new UpdateStateChangedEventArgs(false));
        NoUpdateAvailable?.Invoke(null, EventArgs.Empty);
    }
}
