/*
 * Keeps the updater status, available version and progress for the UI. UpdaterState's static
 * events and the public Set methods both write to it. Each write happens under one lock, and
 * Changed fires after the lock is released and only if some value differs. The three write helpers
 * differ in what they overwrite: Apply replaces all three fields,
 * UpdateProgressWithOptionalVersion keeps the stored version when given null, and UpdateProgress
 * never touches the version.
 */
using System;

namespace Lornetec.CompareTool.Updater;

/// <summary>
/// Holds the current status of the updater to show it in the UI
/// </summary>
public sealed class UpdateStatusHolder
{
    /// <summary>
    /// Status always holds one of these plain string values, compared by ordinal string equality.
    /// </summary>
    public const string Idle = "idle";
    public const string Checking = "checking";
    public const string UpToDate = "up-to-date";
    public const string UpdateAvailable = "update-available";
    public const string Downloading = "downloading";
    public const string ReadyToInstall = "ready-to-install";
    public const string Failed = "failed";

    /// <summary>
    /// Raised on whichever thread made the change, with no lock held.
    /// </summary>
    public event EventHandler Changed;
    
    private readonly object stateLockObject = new();
    private string status = Idle;
    private string availableVersion;
    /// <summary>
    /// Null when no progress value is known.
    /// </summary>
    private int? progress;
    
    public string Status
    {
        get
        {
            lock (this.stateLockObject) return status;
        }
    }

    public string AvailableVersion
    {
        get
        {
            lock (this.stateLockObject) return availableVersion;
        }
    }

    public int? Progress
    {
        get
        {
            lock (this.stateLockObject) return progress;
        }
    }

    public UpdateStatusHolder()
    {
        // Each holder subscribes to the static UpdaterState events for its whole lifetime.
        UpdaterState.UpdateStateChanged += OnUpdaterStateChanged;
        UpdaterState.UpdateFinished += OnUpdaterFinished;
        UpdaterState.UpdateFailedExplicit += OnUpdaterFailed;
        UpdaterState.NoUpdateAvailable += OnUpdaterNoUpdate;
    }

    private void OnUpdaterStateChanged(object sender, UpdateStateChangedEventArgs e)
    {
        // A false value is ignored because UpdaterState raises it just before UpdateFinished,
        // UpdateFailedExplicit or NoUpdateAvailable, whose handlers set the final status.
        if (e.IsInProgress)
        {
            // Progress events update progress; keep the status as Downloading if it is
            // already, or move to it if we were idle/checking
            UpdateProgress(Downloading, this.Progress);
        }
    }

    private void OnUpdaterFinished(object sender, EventArgs e)
    {
        // Keeps the stored version and clears progress.
        UpdateProgress(ReadyToInstall, null);
    }

    private void OnUpdaterFailed(object sender, EventArgs e)
    {
        UpdateProgress(Failed, null);
    }

    private void OnUpdaterNoUpdate(object sender, EventArgs e)
    {
        // Only move out of Downloading (TriggerUpdate may have reported progress already)
        UpdateToNextStateIfCurrentMatches(Downloading, UpToDate);
    }

    /// <summary>
    /// These Apply-based setters clear both the version and the progress.
    /// </summary>
    public void SetChecking() => Apply(Checking, null, null);

    public void SetUpToDate() => Apply(UpToDate, null, null);

    public void SetUpdateAvailable(string version) => Apply(UpdateAvailable, version, null);

    /// <summary>
    /// A null version keeps the known one. For example, SetUpdateAvailable("2.1") followed by
    /// SetDownloading(null, 40) leaves Status downloading, version "2.1" and progress 40.
    /// </summary>
    public void SetDownloading(string version, int? progress) => UpdateProgressWithOptionalVersion(Downloading, version, progress);

    public void SetReadyToInstall(string version) => UpdateProgressWithOptionalVersion(ReadyToInstall, version, null);

    /// <summary>
    /// Unlike SetIdle or SetUpToDate, this keeps the available version.
    /// </summary>
    public void SetFailed() => UpdateProgress(Failed, null);

    public void SetIdle() => Apply(Idle, null, null);

    private void Apply(string status, string availableVersion, int? progress)
    {
        bool changed;
        
        lock (this.stateLockObject)
        {
            // The comparison is made against the old values before they are overwritten, inside
            // the same lock.
            changed = this.status != status || this.availableVersion != availableVersion || this.progress != progress;
            this.status = status;
            this.availableVersion = availableVersion;
            this.progress = progress;
        }

        if (changed)
        {
            this.Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    private void UpdateProgressWithOptionalVersion(string status, string availableVersion, int? progress)
    {
        bool changed;
        
        lock (this.stateLockObject)
        {
            // Null means keep the current version, so the change check compares against the kept
            // value.
            var effectiveVersion = availableVersion ?? this.availableVersion;
            changed = this.status != status || this.availableVersion != effectiveVersion || this.progress != progress;
            this.status = status;
            this.availableVersion = effectiveVersion;
            this.progress = progress;
        }

        if (changed)
        {
            this.Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    private void UpdateProgress(string status, int? progress)
    {
        bool changed;
        
        lock (this.stateLockObject)
        {
            // The version is neither compared nor changed.
            changed = this.status != status || this.progress != progress;
            this.status = status;
            this.progress = progress;
        }

        if (changed)
        {
            this.Changed?.Invoke(this, EventArgs.Empty);
        }
    }
    
    private void UpdateToNextStateIfCurrentMatches(string currentStatus, string newStatus)
    {
        bool changed;

        lock (this.stateLockObject)
        {
            // Returns without raising Changed when the status differs; for example, ReadyToInstall
            // or Failed is not turned into UpToDate.
            if (this.status != currentStatus) return;
            // Moving to UpToDate also clears the version and progress, so a stale version counts
            // as a change.
            changed = this.status != newStatus || this.availableVersion is not null || this.progress != null;
            this.status = newStatus;
            this.availableVersion = null;
            this.progress = null;
        }

        if (changed)
        {
            this.Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
