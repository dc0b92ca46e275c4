/*
 * Turns release channels into display names and display version strings, and parses channel text
 * back into the enum. FormatVersion relies on GetPrereleaseBuildNumber to build the version label,
 * and the two parsers differ in what unknown text yields: Dev, or a fallback the caller chooses.
 */
namespace Lornetec.Velopack;

public static class ChannelHelper
{
    /// <summary>
    /// Msi has no entry, so GetFriendlyName shows it by its enum name.
    /// </summary>
    public static readonly IReadOnlyDictionary<ReleaseChannel, string> FriendlyNames =
        new Dictionary<ReleaseChannel, string>
        {
            { ReleaseChannel.Alpha, "Alpha" },
            { ReleaseChannel.Beta, "Beta" },
            { ReleaseChannel.Win, "Live" },
            { ReleaseChannel.Lts, "LTS" },
            { ReleaseChannel.Dev, "Dev" },
        };

    public static string FormatVersion(global::Velopack.SemanticVersion version, ReleaseChannel channel)
    {
        var baseVersion = $"{version.Major}.{version.Minor}.{version.Patch}";
        if (channel == ReleaseChannel.Win)
            return baseVersion;

        var build = GetPrereleaseBuildNumber(version.Release);
        return build != null ? $"{baseVersion}.{build}" : baseVersion;
    }

    private static string? GetPrereleaseBuildNumber(string? release)
    {
        if (string.IsNullOrEmpty(release))
            return null;

        // Takes the last label made only of digits, so "rc.4.fix" yields "4", and a release with
        // no such label yields null.
        return release.Split('.')
            .LastOrDefault(label => label.Length > 0 && label.All(char.IsDigit));
    }

    public static string GetFriendlyName(ReleaseChannel channel)
    {
        return FriendlyNames.TryGetValue(channel, out var name) ? name : channel.ToString();
    }

    public static ReleaseChannel ToReleaseChannel(this string? locatorChannel)
    {
        if (string.IsNullOrWhiteSpace(locatorChannel))
            return ReleaseChannel.Dev;

        // A failed parse leaves channel at its default, which is Dev, the first member.
        Enum.TryParse(locatorChannel, true, out ReleaseChannel channel);
        return channel;
    }

    /// <summary>
    /// Applies parsing commonly needed in settings scenarios (empty/unknown).
    /// </summary>
    public static ReleaseChannel ParseChannelOrDefault(string? value, ReleaseChannel fallback)
    {
        if (string.IsNullOrWhiteSpace(value) ||
            !Enum.TryParse(value, true, out ReleaseChannel resolved))
            return fallback;

        return resolved;
    }
}
