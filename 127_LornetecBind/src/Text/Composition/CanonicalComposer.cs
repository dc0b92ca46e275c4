/*
 * Computes a canonically composed form of a string one segment at a time. VisitSegments cuts the
 * text into a leading rune plus the runes after it whose Unicode category is a mark, and passes
 * each span to ComposeSegment. ComposeSegment decomposes, reorders and recomposes the span using
 * the shared Normalization tables. A segment yields null when its result matches its input or it
 * holds invalid UTF-16, so Compose copies text only once some segment changes.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Lornetec.Bind.Text.Composition;

/// <summary>
/// Canonical composition (NFC) of plain text.
///
/// Text is split into segments of one character followed by its combining
/// marks. Each segment is canonically decomposed, its marks are reordered by
/// combining class, and it is recomposed through the loaded composition table.
/// Text made only of characters below U+0300 is returned unchanged.
/// </summary>
internal static class CanonicalComposer
{

    public static string Compose(string text)
    {
        // When every char is below U+0300, the same instance is returned without reading the
        // tables.
        if (text.All(c => c < 0x300)) return text;
        StringBuilder? builder = null;
        VisitSegments(text, (start, end, composed) =>
        {
            // The builder is created at the first changed segment and seeded with all text before
            // it, so the earlier unchanged segments are not appended twice.
            if (builder == null && composed != null)
                builder = new StringBuilder(text.Length).Append(text, 0, start);
            builder?.Append(composed ?? text[start..end]);
        });
        return builder?.ToString() ?? text;
    }

    public static void VisitSegments(string text, Action<int, int, string> visit)
    {
        int start = 0;
        while (start < text.Length)
        {
            // The first rune is taken whatever its category, so a stray leading mark opens a
            // segment of its own.
            int end = start + DecodeAt(text, start).Length;
            while (end < text.Length)
            {
                var (rune, length) = DecodeAt(text, end);
                if (!IsCombiningMark(rune)) break;
                end += length;
            }
            string? composed = ComposeSegment(text.AsSpan(start, end - start));
            visit(start, end, composed);
            start = end;
        }
    }

    private static string? ComposeSegment(ReadOnlySpan<char> segment)
    {
        Normalization.Tables.Deconstruct(out Dictionary<int, int[]> decompositions, out _, out Dictionary<int, int> combiningClasses, out Dictionary<(int, int), int> compositions);
        var codePoints = new List<int>(segment.Length);
        bool changed = false;
        for (int i = 0; i < segment.Length;)
        {
            if (Rune.DecodeFromUtf16(segment[i..], out Rune rune, out int consumed) != OperationStatus.Done)
                return null;
            i += consumed;
            if (decompositions.TryGetValue(rune.Value, out int[]? decomp))
            {
                codePoints.AddRange(decomp);
                changed = true;
            }
            else
            {
                codePoints.Add(rune.Value);
            }
        }
        // This is an insertion sort by combining class. A nonzero-class code point moves left only
        // past higher classes, so class-0 starters act as barriers and equal classes keep their
        // order. For example, classes 230,220 after a starter become 220,230.
        for (int i = 1; i < codePoints.Count; ++i)
            for (int j = i; j > 0 && CombiningClass(codePoints[j], combiningClasses) is not 0 and var rank && CombiningClass(codePoints[j - 1], combiningClasses) > rank; --j)
            {
                (codePoints[j - 1], codePoints[j]) = (codePoints[j], codePoints[j - 1]);
                changed = true;
            }
        var result = new List<int>(codePoints.Count) { codePoints[0] };
        // lastCc is the index in result of the last starter, or -1 when the segment opens with a
        // mark, which blocks composition until a starter is kept.
        int lastCc = CombiningClass(codePoints[0], combiningClasses) is 0 ? 0 : -1;
        int maxCc = CombiningClass(codePoints[0], combiningClasses) is 0 ? 0 : int.MaxValue;
        foreach (int cp in codePoints.Skip(1))
        {
            int cc = CombiningClass(cp, combiningClasses);
            // A pair composes when cp directly follows the starter or every mark kept since then
            // has a lower class. maxCc is not updated for composed code points.
            if (lastCc >= 0 && (maxCc < cc || maxCc == 0) && compositions.TryGetValue((result[lastCc], cp), out int composed))
            {
                result[lastCc] = composed;
                changed = true;
                continue;
            }
            if (cc is 0) lastCc = result.Count;
            maxCc = cc;
            result.Add(cp);
        }
        if (!changed) return null;
        var sb = new StringBuilder(segment.Length);
        foreach (int cp in result) sb.Append(new Rune(cp).ToString());
        string? composed2 = sb.ToString();
        // A segment that decomposes and recomposes to its own chars counts as unchanged.
        return composed2.AsSpan().SequenceEqual(segment) ? null : composed2;
    }

    private static (Rune Value, int Length) DecodeAt(string text, int index)
    {
        Rune.DecodeFromUtf16(text.AsSpan(index), out Rune value, out int length);
        return (value, length);
    }

    private static bool IsCombiningMark(Rune rune) => Rune.GetUnicodeCategory(rune) is UnicodeCategory.NonSpacingMark or UnicodeCategory.SpacingCombiningMark or UnicodeCategory.EnclosingMark;

    /// <summary>
    /// Code points missing from the table have class 0.
    /// </summary>
    private static int CombiningClass(int codePoint, Dictionary<int, int> combiningClasses) => combiningClasses.GetValueOrDefault(codePoint);
}
