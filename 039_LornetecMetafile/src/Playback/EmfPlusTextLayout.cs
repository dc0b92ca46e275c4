/*
 * Lays out text into lines using only per-character advances, which are indexed in step with the
 * text. BreakLines splits the text at hard breaks and hands each paragraph to WrapRange. WrapRange
 * word-wraps the paragraph to the width limit and calls MakeLine to compute each character's x
 * offset and the line's width. When the tab width is positive, a tab advances to the next multiple
 * of it.
 */
using SkiaSharp;

namespace Lornetec.Metafile.Playback;

/// <summary>
/// EMF+ text layout: hard line breaks, word wrap to a width and tab stops, computed from the
/// per-character advances alone.
/// </summary>
internal static class EmfPlusTextLayout
{
    /// <summary>
    /// Start is inclusive and End exclusive, both indexing the whole text. Offsets has one x
    /// position per character, measured from the line's start.
    /// </summary>
    internal sealed record Line(int Start, int End, float[] Offsets, float Width);

    public static List<Line> BreakLines(
        ReadOnlySpan<char> text, ReadOnlySpan<float> advances, float maxWidth, float tab,
        bool measureTrailingSpaces)
    {
        var lines = new List<Line>();
        int i = 0;
        while (true)
        {
            int end = i;
            while (end < text.Length && text[end] is not ('\n' or '\r')) end++;
            WrapRange(text, advances, i, end, maxWidth, tab, measureTrailingSpaces, lines);
            if (end >= text.Length) break;
            // A CR LF pair counts as one break. For "a\r\nb", the break is found at index 1 and
            // the next paragraph starts at index 3.
            i = end + (text[end] == '\r' && end + 1 < text.Length && text[end + 1] == '\n' ? 2 : 1);
            // A break at the very end adds no empty last line, but "a\n\nb" yields an empty middle
            // line through WrapRange.
            if (i >= text.Length) break;
        }
        return lines;
    }

    private static void WrapRange(
        ReadOnlySpan<char> t, ReadOnlySpan<float> adv, int start, int end, float max,
        float tab, bool trailing, List<Line> lines)
    {
        // An empty paragraph still produces a line of width 0.
        if (start == end) { lines.Add(new Line(start, end, [], 0)); return; }
        for (int s = start; s < end;)
        {
            float w = 0;
            int lastBreak = -1;
            int e = s;
            for (; e < end; e++)
            {
                // At w = 25 with tab = 20, a tab is 20 - 5 = 15 wide, reaching 40.
                float cw = t[e] == '\t' && tab > 0 ? tab - w % tab : adv[e];
                // Stops before a character that would overflow, unless it is whitespace, which may
                // hang past the edge. The first character is always placed, so each pass makes
                // progress. The 0.001 allowance absorbs rounding.
                if (!(w + cw <= max + 0.001f || char.IsWhiteSpace(t[e])) && e > s) break;
                w += cw;
                if (t[e] is ' ' or '-' or '\u3000' || IsCjkBreakable(t[e]))
                    lastBreak = e;
            }
            int stop = e;
            // On overflow, the cut comes after the last break opportunity. Without one, the line
            // breaks at the overflowing character.
            if (e < end && lastBreak >= s && lastBreak < e) stop = lastBreak + 1;
            int next = stop;
            while (next < end && t[next] == ' ') next++;
            lines.Add(MakeLine(t, adv, s, e < end ? next : stop, tab, trailing));
            s = next;
        }
    }

    private static Line MakeLine(ReadOnlySpan<char> t, ReadOnlySpan<float> adv, int s, int n, float tab, bool trailing)
    {
        // Whitespace at the end is left out of the width unless trailing is set. With advances of
        // 5, "ab " ends at x = 15 but has width 10.
        var o = new float[n - s];
        float x = 0, visible = 0;
        for (int i = s; i < n; i++)
        {
            o[i - s] = x;
            x += t[i] == '\t' && tab > 0 ? tab - x % tab : adv[i];
            if (trailing || !char.IsWhiteSpace(t[i])) visible = x;
        }
        return new Line(s, n, o, visible);
    }

    // CJK ideographs, Hangul syllables and full-width forms, after which a line may break.
    private static bool IsCjkBreakable(char c) =>
        c is >= '\u2E80' and <= '\u9FFF' or >= '\uAC00' and <= '\uD7AF' or >= '\uF900' and <= '\uFAFF' or >= '\uFF00' and <= '\uFFEF';
}
