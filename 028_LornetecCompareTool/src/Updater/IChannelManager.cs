/*
 * Declares the release channels and an async contract for reading the current channel and version,
 * listing versions for each channel, and switching channels.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NuGet.Versioning;

namespace Lornetec.CompareTool.Updater;

public enum ReleaseChannel
{
    Dev,
    Lts,
    Win,
    Beta,
    Alpha,
}

public interface IChannelManager
{
    /// <summary>
    /// The return type is nullable, so callers must handle a missing channel.
    /// </summary>
    ReleaseChannel?                                      GetCurrentChannel();
    SemanticVersion?                                     CurrentVersion();
    Task<IDictionary<ReleaseChannel, List<SemanticVersion>>> GetLatestVersionsDictionaryForEachChannelAsync();
    Task                                                 SwitchChannel(ReleaseChannel channel);
}
