using System.Text.RegularExpressions;

namespace Lornetec.Docx.Compare.LayoutAgnostic;

/// <summary>
/// Normalizes paragraph text. Any whitespace run — tab, vertical tab, form feed, carriage return,
/// line feed, or space — collapses to a single space; the ends are trimmed.
/// </summary>
internal static class ParagraphTextNormalizer
{
    private static readonly Regex WhitespaceRegex = new(@"\s+", RegexOptions.Compiled);

    public static string Normalize(string text)
    {
        // Example: "  a\t\n b  " becomes "a b". Whitespace-only input becomes "".
        return WhitespaceRegex.Replace(text, " ").Trim();
    }
}
