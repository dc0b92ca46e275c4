using log4net;
using Velopack;
using Velopack.Locators;

namespace Lornetec.Velopack;

public class ChannelManager : IChannelManager
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(ChannelManager));

    private readonly IVelopackLocator _locator;
    private readonly string _uRL;
    private readonly bool _isAvailable;
    public bool IsAvailable => _isAvailable;

    public ChannelManager(IVelopackLocator locator)
    {
        _locator = locator;
        _uRL = System.Configuration.ConfigurationManager.AppSettings["VelopackUpdateBucket"] ?? string.Empty;
        // With no configured source every query would fail, so callers check IsAvailable first.
        _isAvailable = !string.IsNullOrEmpty(_uRL);
    }

    public ReleaseChannel? GetCurrentChannel()
    {
        if (Enum.TryParse<ReleaseChannel>(_locator.Channel, true, out var channel))
            return channel;
        return null;
    }

    public SemanticVersion CurrentVersion()
    {
        return _locator.CurrentlyInstalledVersion;
    }

    /// <summary>
    /// Gets the latest versions from each channel
    /// </summary>
    /// <returns>Dictionary of channel names and list of available versions</returns>
    public async Task<IDictionary<ReleaseChannel, List<SemanticVersion>>> GetLatestVersionsDictionaryForEachChannelAsync()
    {
        // Dev is never queried, so the result has no Dev entry; Msi is no Velopack feed (MSI installs).
        var channels = Enum.GetValues<ReleaseChannel>()
            .Where(c => c != ReleaseChannel.Dev && c != ReleaseChannel.Msi)
            .ToList();

        // All channels are queried at once; each query catches its own errors, so WhenAll does not
        // throw for a single channel.
        var results = await Task.WhenAll(channels.Select(QueryChannelAsync));

        return results
            .ToDictionary(r => r.Channel, r => r.Versions);
    }

    /// <summary>
    /// Queries a single channel for available versions
    /// </summary>
    private async Task<ChannelVersionResult> QueryChannelAsync(ReleaseChannel channel)
    {
        try
        {
            var updateOptions = new UpdateOptions
            {
                AllowVersionDowngrade = true,
                ExplicitChannel = channel.ToString().ToLowerInvariant()
            };

            var upm = new UpdateManager(_uRL, updateOptions, _locator);

            var update = await upm.CheckForUpdatesAsync();
            if (update is not null)
            {
                var versions = new List<SemanticVersion>();
                // Delta versions are added so the list can hold older steps, not only the newest
                // full release.
                if (update.DeltasToTarget is var url && url?.Length > 0)
                    versions.AddRange(update.DeltasToTarget.Select(a => a.Version));

                versions.Add(update.TargetFullRelease.Version);
                // Keeps at most the three highest distinct versions, newest first.
                return new ChannelVersionResult(channel, versions.Distinct().OrderByDescending(v => v).Take(3).ToList());
            }
        }
        catch (Exception ex)
        {
            // A failing channel is logged and yields an empty list, so one bad channel does not
            // fail the whole query.
            Log.Warn($"Failed to query channel {channel}", ex);
        }

        return new ChannelVersionResult(channel, new List<SemanticVersion>());
    }

    /// <summary>
    /// Switches to the specified release channel by downloading its latest release and restarting into it.
    /// </summary>
    public async Task SwitchChannel(ReleaseChannel channel)
    {
        var updateOptions = new UpdateOptions
        {
            AllowVersionDowngrade = true,
            ExplicitChannel = channel.ToString().ToLowerInvariant()
        };

        var upm = new UpdateManager(_uRL, updateOptions, _locator);
        var updateInfo = await upm.CheckForUpdatesAsync();

        if (updateInfo != null)
        {
            await upm.DownloadUpdatesAsync(updateInfo, p => { Log.Debug($"Channel switch progress: {p}%"); });
            // Applies the downloaded release and restarts the application, passing "--restart" to
            // the new process.
            upm.ApplyUpdatesAndRestart(updateInfo.TargetFullRelease, ["--restart"]);
        }
        else
        {
            // Unlike the staged switch, finding no update here only logs and returns normally.
            Log.Info($"No updates found for channel {channel}");
        }
    }

    /// <summary>
    /// Downloads the update for the specified channel and stages it without restarting.
    /// </summary>
    /// <param name="channel">Release channel to switch to</param>
    /// <param name="progress">Optional download progress callback (0-100)</param>
    public async Task SwitchChannelStaged(ReleaseChannel channel, Action<int>? progress = null)
    {
        var updateOptions = new UpdateOptions
        {
            AllowVersionDowngrade = true,
            ExplicitChannel = channel.ToString().ToLowerInvariant()
        };

        var upm = new UpdateManager(_uRL, updateOptions, _locator);
        var updateInfo = await upm.CheckForUpdatesAsync();

        if (updateInfo != null)
        {
            // Progress is logged as well as forwarded; a null callback is skipped.
            await upm.DownloadUpdatesAsync(updateInfo, p => { Log.Debug($"Channel switch progress: {p}%"); progress?.Invoke(p); });
            //staged, no restart yet
        }
        else
        {
            Log.Info($"No updates found for channel {channel}");
            // Callers of the staged switch get an exception when the channel has nothing to
            // download.
            throw new InvalidOperationException($"No update available on channel {channel}");
        }
    }

    private sealed record ChannelVersionResult(ReleaseChannel Channel, List<SemanticVersion> Versions);
}
