/*
 * Fetches the latest full-release version for every release channel except Msi from a Velopack
 * update source named in the app settings, and caches the formatted versions keyed by each
 * channel's wire string. EnsureRefreshing starts a background refresh only while some channel has
 * no cached entry. RefreshAsync uses an interlocked flag so that an overlapping call returns at
 * once. It then raises RefreshStarted, queries the channels one after another, and in its finally
 * block clears the flag and raises Refreshed. Entries are only added or overwritten, so a channel
 * whose query fails keeps any earlier value.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Velopack;
using log4net;
using Velopack;
using Velopack.Locators;
using Velopack.Logging;

namespace Lornetec.CompareTool.Updater
{
    /// <summary>
    /// Asks Velopack's feed for the latest version under each release channel's
    /// wire string and keeps the formatted versions by wire string. Only one
    /// refresh runs at a time.
    /// </summary>
    public sealed class ChannelVersionsProbe
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

        /// <summary>
        /// Built once per process; Msi is left out, so it is never probed and never counts as
        /// missing.
        /// </summary>
        private static readonly string[] ChannelWireStrings = Enum.GetValues<ReleaseChannel>()
            .Where(c => c != ReleaseChannel.Msi)
            .Select(c => c.ToWireString())
            .ToArray();

        private readonly ConcurrentDictionary<string, string> _versions = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Holds 1 while a refresh runs and 0 otherwise; it is written only through Interlocked.
        /// </summary>
        private int _refreshing;

        public bool IsRefreshing => Volatile.Read(ref _refreshing) != 0;

        /// <summary>
        /// Returns the live dictionary rather than a copy, so entries can appear while a caller
        /// enumerates it.
        /// </summary>
        public IReadOnlyDictionary<string, string> Snapshot => _versions;

        public event EventHandler Refreshed;

        public event EventHandler RefreshStarted;

        public void EnsureRefreshing()
        {
            // Once every channel has a value, no further refresh starts here, even if the update
            // source has newer releases.
            if (ChannelWireStrings.Any(IsMissing))
            {
                Task.Run(RefreshAsync);
            }
        }

        public async Task RefreshAsync()
        {
            // Exchange sets the flag and returns its old value; an old value of 1 means another
            // run owns it, so this call raises neither event.
            if (Interlocked.Exchange(ref _refreshing, 1) == 1)
            {
                return;
            }

            RefreshStarted?.Invoke(this, EventArgs.Empty);
            try
            {
                string? bucket = System.Configuration.ConfigurationManager.AppSettings["VelopackUpdateBucket"];
                if (string.IsNullOrEmpty(bucket))
                {
                    Log.Debug("VelopackUpdateBucket empty; channel-version probe skipped");
                    // Returning here still runs the finally block, so the flag is reset and
                    // Refreshed fires even though nothing was probed.
                    return;
                }

                foreach (string wire in ChannelWireStrings)
                {
                    try
                    {
                        var updateOptions = new UpdateOptions
                        {
                            AllowVersionDowngrade = true,
                            ExplicitChannel = wire
                        };
                        var locator = new WindowsVelopackLocator(null, new Log4NetLoggerWrapper());
                        var mgr = new UpdateManager(bucket, updateOptions, locator);
                        UpdateInfo info = await mgr.CheckForUpdatesAsync().ConfigureAwait(false);
                        // A null result leaves any earlier entry for this channel untouched.
                        SemanticVersion version = info?.TargetFullRelease?.Version;
                        if (version != null)
                        {
                            _versions[wire] = UpdaterHelper.FormatVersionForChannel(version, wire.ToReleaseChannel());
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Debug($"Channel-version probe failed for '{wire}': {ex.Message}");
                    }
                }
            }
            finally
            {
                // The flag is cleared before Refreshed, so a handler can start a new refresh.
                Interlocked.Exchange(ref _refreshing, 0);
                Refreshed?.Invoke(this, EventArgs.Empty);
            }
        }

        private bool IsMissing(string wire)
        {
            return !_versions.ContainsKey(wire);
        }
    }
}
