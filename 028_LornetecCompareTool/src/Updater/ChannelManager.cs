/*
 * Reads the installed version and release channel from a Velopack locator. It also checks the
 * update source named in app settings for each release channel, and can switch channels by
 * downloading that channel's release, applying it and restarting. Channel queries run
 * concurrently. A failed query is logged and yields an empty version list instead of throwing, so
 * one bad channel does not sink the whole dictionary. Download progress goes only to the debug
 * log.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using NuGet.Versioning;
using Velopack;
using Velopack.Locators;

namespace Lornetec.CompareTool.Updater
{
    public class ChannelManager : IChannelManager
    {
        private static readonly ILog Logger = LogManager.GetLogger(
            System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IVelopackLocator _locator;
        private readonly string _updateBucket;

        public ChannelManager(IVelopackLocator locator)
        {
            _locator = locator;
            // A missing setting becomes an empty string, which is still passed to every
            // UpdateManager as its source.
            _updateBucket = ConfigurationManager.AppSettings["VelopackUpdateBucket"]
                            ?? string.Empty;
        }

        public ReleaseChannel? GetCurrentChannel()
        {
            // An empty or whitespace channel name gives null, meaning no channel is known.
            var channel = _locator.Channel;
            if (!string.IsNullOrWhiteSpace(channel))
            {
                return channel.ToReleaseChannel();
            }

            return null;
        }

        public SemanticVersion CurrentVersion()
        {
            return _locator.CurrentlyInstalledVersion;
        }

        private void Progress(int progress)
        {
            Logger.Debug($"Update progress: {progress}");
        }

        /// <summary>
        /// Collects the delta versions plus the target full release, removes duplicates, sorts
        /// newest first and keeps at most three. For example, deltas 1.2.0 and 1.3.0 with full
        /// release 1.3.0 give [1.3.0, 1.2.0]. A null update or any exception gives an empty list,
        /// still paired with the channel so the caller can key by it.
        /// </summary>
        private async Task<Tuple<ReleaseChannel, List<SemanticVersion>>> GetVersionsToUpdateToFromLatestVersionOnChannelAsync(
            ReleaseChannel channel)
        {
            try
            {
                // Downgrades are allowed so a channel whose release is older than the installed
                // one is still offered; the channel name is lowercased to match the source.
                var options = new UpdateOptions
                {
                    AllowVersionDowngrade = true,
                    ExplicitChannel = channel.ToString().ToLowerInvariant(),
                };
                var updateManager = new UpdateManager(_updateBucket, options);
                UpdateInfo update = await updateManager.CheckForUpdatesAsync();
                if (update != null)
                {
                    var availableVersions = new List<SemanticVersion>();

                    var deltaUpdateAssets = update.DeltasToTarget;
                    if (deltaUpdateAssets != null && deltaUpdateAssets.Length > 0)
                    {
                        availableVersions.AddRange(update.DeltasToTarget.Select(asset => asset.Version));
                    }

                    availableVersions.Add(update.TargetFullRelease.Version);
                    var latestUpToThreeVersions = availableVersions.Distinct().OrderByDescending(v => v).Take(3)
                        .ToList();
                    return new Tuple<ReleaseChannel, List<SemanticVersion>>(channel, latestUpToThreeVersions);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }

            return new Tuple<ReleaseChannel, List<SemanticVersion>>(channel, new List<SemanticVersion>());
        }

        public async Task<IDictionary<ReleaseChannel, List<SemanticVersion>>>
            GetLatestVersionsDictionaryForEachChannelAsync()
        {
            // Covers every ReleaseChannel except None; the Select is lazy, so Task.WhenAll is what
            // starts all channel checks together.
            var tasks = Enum.GetValues(typeof(ReleaseChannel))
                .Cast<ReleaseChannel>()
                .Where(c => c != ReleaseChannel.None)
                .ToList()
                .Select(GetVersionsToUpdateToFromLatestVersionOnChannelAsync);

            var results = await Task.WhenAll(tasks);
            return results.ToDictionary(x => x.Item1, x => x.Item2);
        }

        /// <summary>
        /// Does nothing when no update is found. Exceptions are logged, not rethrown, so callers
        /// cannot tell a failed switch from a skipped one.
        /// </summary>
        public async Task SwitchChannel(ReleaseChannel channel)
        {
            try
            {
                var options = new UpdateOptions
                {
                    AllowVersionDowngrade = true,
                    ExplicitChannel = channel.ToString().ToLowerInvariant(),
                };
                var updateManager = new UpdateManager(_updateBucket, options);
                UpdateInfo update = await updateManager.CheckForUpdatesAsync();
                if (update != null)
                {
                    // The download must finish before applying, because ApplyUpdatesAndRestart
                    // installs the downloaded package.
                    await updateManager.DownloadUpdatesAsync(update, Progress);
                    updateManager.ApplyUpdatesAndRestart(update);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }
    }
}
