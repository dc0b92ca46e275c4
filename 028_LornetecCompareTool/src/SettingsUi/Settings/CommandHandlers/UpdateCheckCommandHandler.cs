/*
 * Handles the three update commands from the settings page, running each on a thread-pool task so
 * the command returns at once. Progress and results are written to the shared UpdateStatusHolder.
 * Each time it raises Changed, the handler pushes the three update settings through the binder.
 * Install reads AvailableVersion from the holder, so it relies on a previous check having stored
 * one, but the code does not enforce that order.
 */
using System;
using System.Threading.Tasks;
using Lornetec.CompareTool.Updater;
using Lornetec.WebFrame.Abstractions.Settings;
using Lornetec.WebFrame.Abstractions.Transport;
using log4net;
using Newtonsoft.Json.Linq;
using Velopack;

namespace Lornetec.CompareTool.SettingsUi.Settings.CommandHandlers
{
    public class UpdateCheckCommandHandler : CommandHandlerBase
    {
        private readonly UpdateStatusHolder _holder;

        public UpdateCheckCommandHandler(TransportHost transport, SettingsBinder binder, ILog log, UpdateStatusHolder holder)
            : base(transport, binder, log)
        {
            _holder = holder ?? throw new ArgumentNullException(nameof(holder));
            // Subscribed here and removed in DisposeCore, so the holder stops calling a disposed
            // handler.
            _holder.Changed += OnHolderChanged;
        }

        public override void Register()
        {
            OnSafeCommand("general.checkForUpdates", HandleCheckForUpdates);
            OnSafeCommand("general.installUpdate", HandleInstallUpdate);
            OnSafeCommand("general.restartToFinishUpdate", HandleRestartToFinishUpdate);
        }

        private void HandleCheckForUpdates(JToken arg)
        {
            // The task is discarded, but each async method catches its own exceptions, so failures
            // end up in the log and holder state instead of going unobserved.
            _ = Task.Run(CheckForUpdatesAsync);
        }

        private void HandleInstallUpdate(JToken arg)
        {
            _ = Task.Run(InstallUpdateAsync);
        }

        private void HandleRestartToFinishUpdate(JToken arg)
        {
            _ = Task.Run(RestartToFinishUpdateAsync);
        }

        private async Task CheckForUpdatesAsync()
        {
            try
            {
                // Checking is set first, so if creating the updater throws, the catch still moves
                // the state on to Failed.
                _holder.SetChecking();
                var updater = new VelopackUpdater(null);

                // When updating isn't possible, this reports up to date rather than failed.
                if (!updater.IsUpdatePossible)
                {
                    _holder.SetUpToDate();
                    return;
                }

                // With ConfigureAwait(false) the continuation, and so the holder updates below, is
                // not tied to the caller's context.
                var newVersion = await updater.CheckForUpdateAndReturnNewestAvailableVersion().ConfigureAwait(false);

                if (newVersion == null)
                {
                    _holder.SetUpToDate();
                }
                else
                {
                    // The version is formatted for the current release channel before it is
                    // stored.
                    _holder.SetUpdateAvailable(UpdaterHelper.FormatVersionForChannel(newVersion, Configuration.VersionProvider.CurrentReleaseChannel));
                }
            }
            catch (Exception ex)
            {
                Log.Warn("CheckForUpdates failed", ex);
                _holder.SetFailed();
            }
        }

        private async Task InstallUpdateAsync()
        {
            try
            {
                // A fresh updater is made for each command, so nothing carries over from the check
                // except the holder's state.
                var updater = new VelopackUpdater(null);
                if (!updater.IsUpdatePossible)
                {
                    _holder.SetFailed();
                    return;
                }

                // Downloading is shown with no progress value until the first progress event
                // arrives.
                _holder.SetDownloading(_holder.AvailableVersion, null);

                // These are named local functions so that the same delegates can be unsubscribed
                // in the finally block.
                void OnProgress(object sender, UpdateProgressEventArgs e) =>
                    _holder.SetDownloading(_holder.AvailableVersion, e.Progress);

                void OnComplete(object sender, UpdateCompleteEventArgs e) =>
                    _holder.SetReadyToInstall(UpdaterHelper.FormatVersionForChannel(e.Version, Configuration.VersionProvider.CurrentReleaseChannel));

                // A failure reported by the event sets Failed without an exception, while an
                // exception thrown by TriggerUpdate reaches the outer catch.
                void OnFailed(object sender, EventArgs e) =>
                    _holder.SetFailed();

                updater.UpdateDownloadProgressChanged += OnProgress;
                updater.UpdateCompleted += OnComplete;
                updater.UpdateFailed += OnFailed;

                try
                {
                    await updater.TriggerUpdate(UpdateStrategy.Standard).ConfigureAwait(false);
                }
                finally
                {
                    // The handlers are removed even when TriggerUpdate throws, so the updater
                    // stops writing to the holder.
                    updater.UpdateDownloadProgressChanged -= OnProgress;
                    updater.UpdateCompleted -= OnComplete;
                    updater.UpdateFailed -= OnFailed;
                }
            }
            catch (Exception ex)
            {
                Log.Warn("InstallUpdate failed", ex);
                _holder.SetFailed();
            }
        }

        /// <summary>
        /// This method is synchronous inside Task.Run and returns an already completed task.
        /// </summary>
        private Task RestartToFinishUpdateAsync()
        {
            try
            {
                var updater = new VelopackUpdater(null);
                updater.RestartApp();
            }
            catch (Exception ex)
            {
                // On failure the error is logged and the holder state is left unchanged.
                Log.Error("RestartToFinishUpdate failed", ex);
            }
            return Task.CompletedTask;
        }

        private void OnHolderChanged(object sender, EventArgs e)
        {
            // Changed carries no details, so all three update settings are pushed on every change.
            Binder.PushSetting("general.updateStatus");
            Binder.PushSetting("general.updateAvailableVersion");
            Binder.PushSetting("general.updateProgress");
        }

        protected override void DisposeCore()
        {
            _holder.Changed -= OnHolderChanged;
            base.DisposeCore();
        }
    }
}
