/*
 * Maps character positions of one string onto another by diffing case-, quote- and
 * whitespace-folded copies, then counts aligned text characters.
 */
using System.Buffers;

using Lornetec.CDiff;
using Lornetec.Collections;

namespace Lornetec.Docx.RedlineSideBySide;

internal static class TextAligner
{
    /// <summary>
    /// Returns one entry per character of from holding its index in to, or -1 where unaligned; for
    /// example Don’t against DON'T folds both to DON'T, so if the diff reports them equal each
    /// index maps to itself.
    /// </summary>
    public static int[] Align(string from, string to)
    {
        var map = new int[from.Length];
        Array.Fill(map, -1);

        if (from.Length == 0 || to.Length == 0) return map;

        int positionFrom = 0;
        int positionTo = 0;

        // Normalise keeps each string's length, so diff positions index the original strings
        // directly.
        foreach (var op in SuffixAutomaton.BasicDiffRaw(Normalise(from), Normalise(to)))
        {
            if (op is Equal equal)
            {
                for (int i = 0; i < equal.Eq.Length; i++) map[positionFrom + i] = positionTo + i;

                positionFrom += equal.Eq.Length;
                positionTo += equal.Eq.Length;
            }
            else if (op is DelIns change)
            {
                // Changed spans advance both cursors but leave their map entries at -1.
                positionFrom += change.Del.Length;
                positionTo += change.Ins.Length;
            }
        }

        return map;
    }

    /// <summary>
    /// Counts characters of from that are both aligned and pass IsText; map must come from Align on
    /// the same from.
    /// </summary>
    public static int AlignedTextCount(string from, int[] map, bool withWhitespace = false)
    {
        int count = 0;

        for (int i = 0; i < map.Length; i++)
            if (map[i] >= 0 && IsText(from[i], withWhitespace))
                count++;

        return count;
    }

    public static int TextLength(string text, bool withWhitespace = false) => text.Count(c => TextAligner.IsText(c, withWhitespace));

    /// <summary>
    /// U+FFFC is never counted as text; whitespace counts only when withWhitespace is true.
    /// </summary>
    private static bool IsText(char c, bool withWhitespace) => c != '\uFFFC' && (withWhitespace || !char.IsWhiteSpace(c));

    static string Normalise(string value) => string.Create(value.Length, value, static (chars, source) =>
    {
        for (int i = 0; i < source.Length; i++)
        {
            chars[i] = TextAligner.Normalise(source[i]);
        }
    });

    internal static char Normalise(char c)
    {
        switch (c)
        {
            case '\t':
            case '\n':
            case '\r':
            case '\u00A0':
                return ' ';
            case '\u2018':
            case '\u2019':
            case '\u201A':
            case '\u201B':
                return '\'';
            case '\u201C':
            case '\u201D':
            case '\u201E':
            case '\u201F':
                return '"';
            default:
                return char.ToUpperInvariant(c);
        }
    }
}
