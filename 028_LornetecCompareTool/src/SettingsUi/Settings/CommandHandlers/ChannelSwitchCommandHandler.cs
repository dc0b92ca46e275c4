/*
 * Handles the release-channel switch and channel-version refresh commands from the settings page.
 * A switch maps the payload to a release channel, then runs the staged download on a background
 * task so the transport callback returns at once. Shared UpdaterState blocks overlapping updates,
 * and UpdateStatusHolder receives download progress for display. Once the task starts, its outcome
 * is written back to UpdaterState as exactly one of complete, no-update or failed.
 */
using System.Threading.Tasks;
using Lornetec.CompareTool.Updater;
using Lornetec.Velopack;
using log4net;
using Newtonsoft.Json.Linq;

namespace Lornetec.CompareTool.SettingsUi.Settings.CommandHandlers;

public class ChannelSwitchCommandHandler : CommandHandlerBase
{
    /// <summary>
    /// Nullable because the dependency bundle may carry no channel manager, in which case the
    /// switch command logs and stops.
    /// </summary>
    private readonly IChannelManager? _channelManager;
    private readonly UpdateStatusHolder _updateStatusHolder;

    public ChannelSwitchCommandHandler(
        WebFrame.Abstractions.Transport.TransportHost transport,
        WebFrame.Abstractions.Settings.SettingsBinder binder,
        ILog log,
        ChannelDependencies deps,
        UpdateStatusHolder holder) : base(transport, binder, log)
    {
        _channelManager = deps.ChannelManager;
        // The status holder is required, unlike the channel manager, and a null one fails
        // construction.
        _updateStatusHolder = holder ?? throw new ArgumentNullException(nameof(holder));
    }

    public override void Register()
    {
        OnSafeCommand("internal.switchReleaseChannel", payload =>
        {
            // A missing payload defaults to the win channel.
            var channel = payload?.ToString() ?? "win";
            Log.Info($"Switch release channel requested: {channel}");

            if (_channelManager is null || !_channelManager.IsAvailable)
            {
                Log.Warn("Channel manager not available — channel switch not supported in this build");
                return;
            }

            // Matching is exact and case-sensitive, and unrecognised names fall back to Win:
            // "beta" maps to Beta, while "Beta" or "stable" maps to Win.
            var releaseChannel = channel switch
            {
                "win" => Velopack.ReleaseChannel.Win,
                "beta" => Velopack.ReleaseChannel.Beta,
                "dev" => Velopack.ReleaseChannel.Dev,
                "alpha" => Velopack.ReleaseChannel.Alpha,
                "lts" => Velopack.ReleaseChannel.Lts,
                _ => Velopack.ReleaseChannel.Win
            };

            // Fire-and-forget: the task is discarded, so any exception must be handled inside it,
            // which the catch blocks below do.
            _ = Task.Run(async () =>
            {
                // When another update is running, the holder is marked failed and UpdaterState is
                // neither started nor finished, which leaves the running update's state as it is.
                if (Updater.UpdaterState.IsUpdateInProgress)
                {
                    Log.Info("Channel switch deferred: another update is already in progress.");
                    _updateStatusHolder.SetFailed();
                    return;
                }

                var holder = _updateStatusHolder;
                Updater.UpdaterState.Start();
                bool staged = false, noUpdate = false;
                try
                {
                    holder?.SetDownloading(null, null);
                    // The null-forgiving operator holds because the null check above ran before
                    // the task was queued. Each progress value p is passed to the holder with a
                    // null first argument.
                    await _channelManager!.SwitchChannelStaged(releaseChannel,
                        p => holder?.SetDownloading(null, p));

                    // SwitchChannelStaged returned without throwing → update is staged and ready.
                    Binder.PushSetting("internal.releaseChannel");
                    staged = true;
                }
                catch (InvalidOperationException)
                {
                    // An InvalidOperationException is treated as the channel having no update, not
                    // as a failure.
                    noUpdate = true;
                    Log.Info($"No update available on channel {releaseChannel}");
                }
                catch (Exception ex)
                {
                    Log.Error($"Channel switch failed", ex);
                }
                finally
                {
                    // Runs on every path after Start, so UpdaterState never stays marked as in
                    // progress.
                    if (staged) Updater.UpdaterState.Complete();
                    else if (noUpdate) Updater.UpdaterState.NoUpdate();
                    else Updater.UpdaterState.Fail();
                }
            });
        });

        OnSafeCommand("internal.refreshChannelVersions", _ =>
        {
            // A probe that cannot be resolved makes this a no-op.
            ResolveService<ChannelVersionsProbe>()?.EnsureRefreshing();
        });
    }
}
