namespace Lornetec.Velopack;

/// <summary>
/// Release channels / streams
/// </summary>
public enum ReleaseChannel
{
    /// <summary>
    /// Latest builds from CI
    /// </summary>
    Dev,

    /// <summary>
    /// Long-term supported version
    /// </summary>
    Lts,

    /// <summary>
    /// Winner build, live build, production build, degined as `Win` because it was confusing with `Release` type of channel
    /// </summary>
    Win,

    /// <summary>
    /// Beta builds
    /// </summary>
    Beta,

    /// <summary>
    /// Alpha builds
    /// </summary>
    Alpha,

    /// <summary>
    /// Builds installed by the Windows MSI rather than through a Velopack feed; the channel an MSI install
    /// reports when its own ReleaseChannel app setting names none
    /// </summary>
    Msi,
}

public static class ReleaseChannelExtensions
{
    /// <summary>
    /// Returns the enum name used for both Velopack channel files and download paths.
    /// </summary>
    public static string ToWireString(this ReleaseChannel channel) => channel switch
    {
        ReleaseChannel.Dev => "dev",
        ReleaseChannel.Alpha => "alpha",
        ReleaseChannel.Beta => "beta",
        ReleaseChannel.Win => "win",
        ReleaseChannel.Lts => "lts",
        ReleaseChannel.Msi => "msi",
        _ => throw new ArgumentOutOfRangeException(nameof(channel))
    };

}
