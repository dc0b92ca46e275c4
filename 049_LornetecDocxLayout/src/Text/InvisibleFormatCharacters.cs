namespace Lornetec.Docx.Layout.Text;

/// <summary>
/// Invisible Unicode format characters that are *not* RTL-forcers and not bidi controls: <c>U+200B</c>
/// ZERO WIDTH SPACE (a word-break opportunity), <c>U+2060</c> WORD JOINER (its absence: do not break),
/// and <c>U+FEFF</c> ZERO WIDTH NON-BREAKING SPACE (BOM, erroneous inline when no longer at the file start).
/// They display nothing; <see cref="ComplexScript.RequiresShaping"/> routes a run carrying one to the shaping
/// path without forcing RTL.
/// </summary>
internal static class InvisibleFormatCharacters
{
    /// <summary>
    /// Comparing an int with char constants promotes each to its code value, so supplementary
    /// codepoints never match.
    /// </summary>
    public static bool IsInvisible(int cp) => cp is '\u200B' or '\u2060' or '\uFEFF';

    /// <summary>
    /// Whether the text carries any of these invisible format characters.
    /// </summary>
    public static bool ContainsAny(string text) => text.AsSpan().IndexOfAny('\u200B', '\u2060', '\uFEFF') >= 0;
}
