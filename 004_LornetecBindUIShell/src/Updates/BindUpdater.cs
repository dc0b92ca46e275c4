using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Bind.Types;
using Lornetec.Bind.Worker.Contracts;
using Lornetec.Platform.Sync;
using Lornetec.Velopack;
using global::Velopack;
using global::Velopack.Locators;
using log4net;

namespace Lornetec.Bind.UI.Shell.Updates;

/// <summary>
/// The shell's self-updater - checks for and downloads a new release in the background and exposes the
/// outcome to whatever UI asks.
/// </summary>
public sealed class BindUpdater : IBindUpdates
{
	private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

	/// <summary>A release is applied at startup only when none of these is held.</summary>
	private static readonly string[] RunningLocks = { "Lornetec.Bind.SingleInstance", "Lornetec.Bind.AdminEditor" };

	private readonly object _gate = new();
	private readonly UpdateManager _manager;
	private readonly Action<VelopackAsset, string[]> _apply;
	private readonly UpdateChannel _channel;

	private bool _inProgress;
	private bool _staged;
	private bool _restart;
	private bool _primary;
	private Task<bool>? _check;

	internal BindUpdater(UpdateManager manager, UpdateChannel channel, Action<VelopackAsset, string[]>? apply = null)
	{
		_manager = manager;
		// The default replaces the running process with the new release; tests pass their own
		// action instead.
		_apply = apply ?? ((release, args) => manager.ApplyUpdatesAndRestart(release, args));
		_channel = channel;
	}

    /// <summary>
    /// Builds the Velopack startup hooks with automatic apply turned off - a downloaded release is applied by
    /// <see cref="ApplyAtStartup(string[])"/> instead.
    /// </summary>
    public static VelopackApp Hooks(IVelopackLocator? locator)
    {
        VelopackApp app = VelopackApp.Build().SetAutoApplyOnStartup(false);

        return locator is null ? app : app.SetLocator(locator);
    }

	public static BindUpdater? For(
		BindShellOptions options, string? feed, string? configuredChannel, Func<IVelopackLocator?> locator
	) => For(options, feed, configuredChannel, locator, null);

    /// <param name="apply">test only - driving <see cref="UpdateManager.ApplyUpdatesAndRestart(VelopackAsset, string[])"/> would replace the test host process</param>
	internal static BindUpdater? For(
		BindShellOptions options, string? feed, string? configuredChannel, Func<IVelopackLocator?> locator,
		Action<VelopackAsset, string[]>? apply
	)
	{
		// The first matching reason wins. A blank feed is checked first, which is why feed is used
		// below without a null check.
		string? off =
			string.IsNullOrWhiteSpace(feed) ? "no VelopackUpdateBucket" :
			options.AdminEditor ? "the admin editor" :
			options.StoreRoot is not null ? "a test instance (--store-root)" :
			null;

		if (off is not null) {
			Log.Info($"Updates off: {off}");
			return null;
		}

		try {
			IVelopackLocator? resolved = locator();
			var manager = new UpdateManager(feed!, null, resolved);

			if (!manager.IsInstalled) {
				Log.Info("Updates off: not installed by Velopack");
				return null;
			}

			// The installed release decides - a release built for the beta channel is never switched back to
			// alpha by a setting carried over from an older install.
			ReleaseChannel channel = ChannelHelper.ParseChannelOrDefault(
				resolved?.Channel,
				ChannelHelper.ParseChannelOrDefault(configuredChannel, ReleaseChannel.Beta)
			);

			Log.Info($"Updates on: {manager.CurrentVersion} on {channel.ToWireString()}");

			return new BindUpdater(manager, ToDto(channel), apply);
		}
		catch (Exception exception) {
			// Any failure while starting leaves updates off instead of failing the shell. That
			// includes ToDto, whose Enum.Parse throws if the channel name has no UpdateChannel
			// member.
			Log.Warn($"Updates off: the updater failed to start\n{FailureCause.Of(exception)}");
			return null;
		}
	}

	public UpdateStatusDto Status()
	{
		lock (_gate) {
			return new UpdateStatusDto {
				Version = _manager.CurrentVersion?.ToString() ?? "",
				Channel = _channel,
				InProgress = _inProgress,
				Staged = _staged
			};
		}
	}

	/// <summary>A failed check is already logged, so the returned task need not be awaited.</summary>
	public Task Start()
	{
		// Only Start marks this process as primary, so a bare CheckNow never lets
		// ApplyIfRestarting launch anything.
		lock (_gate) _primary = true;

		return CheckNow();
	}

	public Task<bool> CheckNow()
	{
		lock (_gate) {
			// At most one check runs at a time: callers during a check share its task, and only a
			// finished task is replaced.
			if (_check is null or { IsCompleted: true }) {
				// Task.Run escapes the caller's synchronization context.
				_check = Task.Run(() => CheckAsync(CancellationToken.None));
			}

			return _check;
		}
	}

	private async Task<bool> CheckAsync(CancellationToken cancellationToken)
	{
		try {
			UpdateInfo? found = await _manager.CheckForUpdatesAsync().ConfigureAwait(false);

			if (found is null) {
				Log.Info("Updates: this is the latest release");
				return true;
			}

			Log.Info($"Updates: downloading {found.TargetFullRelease.Version}");

			Set(inProgress: true, staged: false);

			await _manager.DownloadUpdatesAsync(found, null, cancellationToken).ConfigureAwait(false);

			Log.Info($"Updates: {found.TargetFullRelease.Version} is ready for a restart");

			Set(inProgress: false, staged: true);

			return true;
		}
		catch (Exception exception) {
			Log.Warn($"Updates: the check or download failed\n{FailureCause.Of(exception)}");
			// Every failure ends here, so the task never faults and the caller of Start need not
			// await it.
			Set(inProgress: false, staged: false);
			return false;
		}
	}

	public void RestartAfterClose()
	{
		lock (_gate) _restart = true;
	}

	/// <summary>
	/// Launches the new version only if a restart was asked for and this process started the updater -
	/// otherwise the staged release is left to apply at next startup.
	/// </summary>
	public void ApplyIfRestarting()
	{
		lock (_gate) {
			if (!_primary || !_restart) {
				return;
			}
		}

		VelopackAsset? release = _manager.UpdatePendingRestart;

		if (release is null) {
			Log.Warn("Updates: restart asked for, but no downloaded release");
			return;
		}

		Log.Info($"Updates: restarting into {release.Version}");

		_apply(release, new[] { "--restart" });
	}

	/// <summary>
	/// A release downloaded by an earlier session is applied here, so the user starts on the new version
	/// rather than waiting for it after they have closed.
	/// </summary>
	public void ApplyAtStartup(string[] args) => ApplyAtStartup(args, RunningLocks);

	internal void ApplyAtStartup(string[] args, IReadOnlyList<string> locks)
	{
		VelopackAsset? release = _manager.UpdatePendingRestart;

		if (release is null) {
			return;
		}

		// A Bind that is already running gets to finish what it was doing - applying a release would close
		// it.
		var held = new List<IDisposable>();

		// Each lock is tried without waiting, and one already held means another copy is running.
		// Every lock taken is released in the finally block, before the release is applied.
		try {
			foreach (string name in locks) {
				IDisposable? held_ = ProcessLock.TryAcquire(name, TimeSpan.Zero);

				if (held_ is null) {
					Log.Info($"Updates: {release.Version} is downloaded; a Bind is running, so it applies later");
					return;
				}

				held.Add(held_);
			}
		}
		finally {
			held.ForEach(l => l.Dispose());
		}

		Log.Info($"Updates: applying {release.Version}, downloaded earlier, then starting again");

		// The startup arguments are passed on unchanged to the restarted process.
		_apply(release, args);
	}

	private void Set(bool inProgress, bool staged)
	{
		lock (_gate) {
			// Changed fires only when either flag really changes.
			if (_inProgress == inProgress && _staged == staged) {
				return;
			}

			_inProgress = inProgress;
			_staged = staged;
		}

		// Changed is raised outside the lock. Because only CheckAsync calls Set, it is raised on a
		// thread-pool thread rather than the UI thread.
		Changed?.Invoke();
	}

	public event Action? Changed;

	private static UpdateChannel ToDto(ReleaseChannel channel) => Enum.Parse<UpdateChannel>(channel.ToString());
}
