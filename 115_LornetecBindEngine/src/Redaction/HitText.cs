namespace Lornetec.Bind.Engine.Redaction;

using System.Text.RegularExpressions;

/// <summary>
/// The canonical form of a stretch of text as the UI sees it: trim, then every run of whitespace becomes one space,
/// then lower-case. A caption's recorded identity hash and the selection's live hash are both taken through this, so
/// "the same text" means the same thing at both ends.
/// </summary>
internal static partial class HitText
{
    /// <summary>
    /// Trimming comes first, so leading or trailing whitespace is dropped rather than left as a
    /// single space. Invariant lower-casing keeps the key the same on every machine culture.
    /// </summary>
    public static string Key(string text)
        => MultiWhitespace().Replace(text.Trim(), " ").ToLowerInvariant();

    [GeneratedRegex(@"\s+")]
    private static partial Regex MultiWhitespace();
}
