namespace Lornetec.Docx.Layout.Fonts;

/// <summary>
/// The Latin letter families substituted when a requested family lacks a Latin letter glyph;
/// the list is consulted only for a miss.
/// </summary>
internal static class LatinLetterFallback
{
    /// <summary>
    /// True for a codepoint in the A–Z or a–z range.
    /// </summary>
    public static bool Applies(int codepoint, bool onWindows)
    {
        // The onWindows flag takes no part in the result; only A–Z (65..90) and a–z (97..122)
        // apply.
        return IsLatinLetter(codepoint);
    }

    /// <summary>
    /// The substitute families for a Latin letter that <paramref name="requestedFamily"/> lacks.
    /// </summary>
    public static IEnumerable<string> Families(string requestedFamily, string? genericDefault)
    {
        // The requested family does not affect the result; only the generic default does.
        return Families(genericDefault);
    }

    /// <summary>
    /// The generic default family, when there is one, followed by Calibri.
    /// </summary>
    public static IEnumerable<string> Families(string? genericDefault)
    {
        // A null or empty default is dropped, leaving Calibri alone, so the list is never empty.
        if (string.IsNullOrEmpty(genericDefault))
        {
            return new[] { ConfigData.Calibri };
        }
        return new[] { genericDefault, ConfigData.Calibri };
    }

    /// <summary>
    /// Plain ASCII letters only; accented Latin letters such as U+00E9 return false.
    /// </summary>
    internal static bool IsLatinLetter(int codepoint)
    {
        return (codepoint >= 65 && codepoint <= 90) || (codepoint >= 97 && codepoint <= 122);
    }
}
