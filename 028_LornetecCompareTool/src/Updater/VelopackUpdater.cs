/*
 * Wraps a Velopack UpdateManager to check for, download and apply application updates, and reports
 * progress and outcomes through events. The manager is created only when the VelopackUpdateBucket
 * app setting is non-empty; otherwise each public method returns early and IsUpdatePossible is
 * false. SetCurrentVersion points VersionProvider at the version and channel Velopack reports, and
 * the update check compares candidates against that version. TriggerUpdate downloads the release
 * and raises UpdateCompleted or UpdateFailed, after which RestartApp applies the pending update
 * and restarts the process.
 */
using System;
using System.Configuration;
using System.Threading.Tasks;
using Lornetec.CompareTool.Configuration;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Velopack;
using log4net;
using Velopack;
using Velopack.Locators;

namespace Lornetec.CompareTool.Updater;

public class VelopackUpdater
{
    private static readonly ILog log = LogManager.GetLogger(typeof(VelopackUpdater));

    private readonly WindowsVelopackLocator locator;
    private readonly UpdateManager manager;
    /// <summary>
    /// True whenever the manager was created; whether Velopack considers the app installed is
    /// checked separately through manager.IsInstalled in RestartApp.
    /// </summary>
    private readonly bool isInstalled;

    public event EventHandler<UpdateProgressEventArgs>? UpdateDownloadProgressChanged;
    public event EventHandler<UpdateCompleteEventArgs>? UpdateCompleted;
    public event EventHandler? UpdateFailed;
    public bool IsUpdatePossible => isInstalled;

    public VelopackUpdater(UpdateOptions? options = null)
    {
        // The same locator is handed to the manager and later supplies the release channel in
        // SetCurrentVersion.
        locator = new(null, new Log4NetLoggerWrapper());

        var bucket = ConfigurationManager.AppSettings["VelopackUpdateBucket"];
        if (!string.IsNullOrEmpty(bucket))
        {
            // Only initialize UpdateManager if the VelopackUpdateBucket setting in application settings config is
            // present.
            manager = new(bucket, options, locator);
            isInstalled = true;
        }
    }

    /// <summary>
    /// Does nothing without a manager, and throws if Velopack reports no current version instead of
    /// leaving VersionProvider on its previous logic.
    /// </summary>
    public void SetCurrentVersion()
    {
        if (manager is null)
        {
            return;
        }

        SemanticVersion currentVersion = manager.CurrentVersion
            ?? throw new InvalidOperationException("Velopack manager has no current version");

        // The version is captured once at this call, while the channel lambda asks the locator
        // again each time it is invoked.
        VersionProvider.ReplaceVersionLogic(() => currentVersion);
        VersionProvider.ReplaceCurrentChannelLogic(() => locator.Channel.ToReleaseChannel());
    }

    /// <summary>
    /// Returns the target release version only when it is strictly newer than
    /// VersionProvider.CurrentVersion: with current 2.1.0, a target of 2.2.0 returns 2.2.0 and a
    /// target of 2.1.0 returns null. Exceptions are logged as warnings and also give null, so
    /// callers cannot tell a failed check from no update.
    /// </summary>
    public async Task<SemanticVersion?> CheckForUpdateAndReturnNewestAvailableVersion()
    {
        if (manager is null)
        {
            return null;
        }

        try
        {
            var updateInfo = await manager.CheckForUpdatesAsync().ConfigureAwait(false);
            // Both the update info and its target release may be null, and either case falls
            // through to the null result.
            SemanticVersion? candidateVersion = updateInfo?.TargetFullRelease?.Version;

            if (candidateVersion is not null && candidateVersion > VersionProvider.CurrentVersion)
            {
                log.Info($"Update available: {candidateVersion}");
                return candidateVersion;
            }
        }
        catch (Exception ex)
        {
            log.Warn("CheckForUpdates failed", ex);
        }

        return null;
    }

    /// <summary>
    /// Unlike the check above, this downloads whatever update Velopack reports without comparing it
    /// to VersionProvider. Failures are logged and surfaced only through UpdateFailed, never thrown
    /// to the caller.
    /// </summary>
    public async Task TriggerUpdate(UpdateStrategy strategy = UpdateStrategy.Standard)
    {
        if (manager is null)
        {
            return;
        }

        try
        {
            var updateInfo = await manager.CheckForUpdatesAsync().ConfigureAwait(false);
            if (updateInfo == null)
            {
                log.Info("No update available");
                return;
            }

            LogUpdatePath(updateInfo);

            // ReportProgress forwards each percentage to UpdateDownloadProgressChanged; the
            // downloaded release is applied only later, by RestartApp.
            await manager
                .DownloadUpdatesAsync(updateInfo, ReportProgress, cancelToken: default)
                .ConfigureAwait(false);

            UpdateCompleted?.Invoke(this, new UpdateCompleteEventArgs(updateInfo.TargetFullRelease.Version));
        }
        catch (Exception ex)
        {
            log.Error("Update failed", ex);
            UpdateFailed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Logs whether the update arrives as a full package or as deltas. With zero deltas it logs
    /// FULL; otherwise it sums the delta sizes, so deltas of 300 and 200 bytes log Deltas=2
    /// totaling 500 bytes. A missing target or base release logs 0 bytes or (none).
    /// </summary>
    private static void LogUpdatePath(UpdateInfo updateInfo)
    {
        long totalSize = updateInfo.TargetFullRelease?.Size ?? 0;
        string versionFileName = updateInfo.TargetFullRelease?.FileName ?? "(none)";
        var deltas = updateInfo.DeltasToTarget;
        int deltaCount = deltas?.Length ?? 0;
        long deltaBytes = 0;

        if (deltas != null)
        {
            foreach (var delta in deltas)
            {
                deltaBytes += delta.Size;
            }
        }

        string baseFile = updateInfo.BaseRelease?.FileName ?? "(none)";

        if (deltaCount == 0)
        {
            log.Info($"Update path: FULL (no deltas in feed). Target={versionFileName} ({totalSize} bytes). Base={baseFile}.");
        }
        else
        {
            log.Info($"Update path: DELTA. Target={versionFileName} ({totalSize} bytes). Base={baseFile}. Deltas={deltaCount} totaling {deltaBytes} bytes.");
        }
    }

    /// <summary>
    /// Returns without action unless Velopack reports the app as installed; otherwise
    /// BeforeProcessExit.RunThenExit runs ApplyUpdateAndRestart, which hands the pending update to
    /// Velopack to apply and relaunch.
    /// </summary>
    public void RestartApp()
    {
        if (manager is null || !manager.IsInstalled)
        {
            return;
        }

        log.Info("Restarting app to apply update...");
        BeforeProcessExit.RunThenExit(ApplyUpdateAndRestart);
    }

    /// <summary>
    /// Depends on RestartApp having already confirmed that the manager exists.
    /// </summary>
    private void ApplyUpdateAndRestart() => manager!.ApplyUpdatesAndRestart(manager.UpdatePendingRestart!);

    private void ReportProgress(int progress) => UpdateDownloadProgressChanged?.Invoke(this, new UpdateProgressEventArgs(progress));
}

/// <summary>
/// Carries the download percentage passed in by Velopack's progress callback.
/// </summary>
public class UpdateProgressEventArgs : EventArgs
{
    public int Progress { get; }

    public UpdateProgressEventArgs(int progress) => Progress = progress;
}

/// <summary>
/// Carries the version of the release whose download finished.
/// </summary>
public class UpdateCompleteEventArgs : EventArgs
{
    public SemanticVersion Version { get; }
    public UpdateCompleteEventArgs(SemanticVersion version) => Version = version;
}
