using System.Collections.Generic;
using Lornetec.Velopack;

namespace Lornetec.CompareTool.Updater;

/// <summary>
/// Thin pass-through to ChannelHelper so Updater code can format versions and channel names from a
/// single place.
/// </summary>
public static class UpdaterHelper
{
    /// <summary>
    /// E.g.: { ReleaseChannel.Win, "Production" }, { ReleaseChannel.Beta, "Beta" }
    /// </summary>
    public static IReadOnlyDictionary<ReleaseChannel, string> UserFriendlyNameDictionary => ChannelHelper.FriendlyNames;

    /// <summary>
    /// E.g.: "Production v.26.2.1", "Beta v.26.2.2-beta.2"
    /// </summary>
    public static string FormatVersionForChannel(global::Velopack.SemanticVersion version, ReleaseChannel channel) =>
        ChannelHelper.FormatVersion(version, channel);
}
