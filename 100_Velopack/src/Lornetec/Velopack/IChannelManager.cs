/*
 * Contract for reading the installed channel and version, listing the versions each channel
 * offers, and switching channels with or without a restart.
 */
using Velopack;

namespace Lornetec.Velopack;

public interface IChannelManager
{
    bool IsAvailable { get; }

    ReleaseChannel? GetCurrentChannel();

    SemanticVersion CurrentVersion();

    Task<IDictionary<ReleaseChannel, List<SemanticVersion>>> GetLatestVersionsDictionaryForEachChannelAsync();

    Task SwitchChannel(ReleaseChannel channel);

    Task SwitchChannelStaged(ReleaseChannel channel, Action<int>? progress = null);
}
