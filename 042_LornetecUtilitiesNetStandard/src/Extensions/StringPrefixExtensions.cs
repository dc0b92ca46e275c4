namespace Lornetec.Utilities.NetStandard.Extensions;

/// <summary>
/// Ordinal, so results don't vary by culture; an empty prefix always matches.
/// </summary>
public static class StringPrefixExtensions
{
    /// <summary>Ordinal, case-insensitive prefix test, e.g. "H1".StartsWithIgnoringCase("h").</summary>
    public static bool StartsWithIgnoringCase(this string value, string prefix) =>
        value.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
}
