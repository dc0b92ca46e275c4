using System;

namespace Lornetec.Sweeper.Types.Settings;

/// <summary>
/// Wire encoding for the NewOutlookMode setting. Lowercase string.
/// </summary>
public static class NewOutlookModeWire
{
    public const string Enabled = "enabled";

    public const string Disabled = "disabled";

    /// <summary>
    /// Converts the <see cref="NewOutlookMode"/> enum to its wire representation.
    /// </summary>
    public static string ToWire(this NewOutlookMode mode)
    {
        // Every value other than Disabled encodes as "enabled", so a new enum member would be sent
        // as enabled rather than failing.
        return mode == NewOutlookMode.Disabled
            ? Disabled
            : Enabled;
    }

    /// <summary>
    /// Converts a wire string back to <see cref="NewOutlookMode"/>.
    /// Unknown values default to <see cref="NewOutlookMode.Enabled"/>.
    /// </summary>
    public static NewOutlookMode FromWire(string? value)
    {
        // Matching ignores case, so "DISABLED" reads as disabled; null, empty or unrecognised text
        // reads as enabled.
        return string.Equals(value, Disabled, StringComparison.OrdinalIgnoreCase)
            ? NewOutlookMode.Disabled
            : NewOutlookMode.Enabled;
    }
}
