namespace Lornetec.Bind.Text;

/// <summary>Joins regex hits that the page text keeps apart with nothing but spacing. A gap
/// without a line break is crossed only when geometry agrees: the glyphs on either side sit on
/// one line (their midlines lie within half a line height of each other) and the advance between
/// them is at most one line height. Spacing that runs up to a line break is taken into the hit
/// before it. Each joined group is returned as one span per text line that a crossed gap
/// touches.</summary>
public static class AdjacentHits
{
    public static IReadOnlyList<HitSpan> Joins(PageText page, IEnumerable<HitSpan> hits)
    {
        string text = page.Text;
        List<HitSpan> output = [];
        List<(int Start, int End)> gaps = [];
        int groupStart = -1;
        int groupEnd = -1;

        void Flush()
        {
            if (gaps.Count == 0)
            {
                return;
            }

            // Emit each line of the group that a crossed gap touches; groups without crossed
            // gaps emit nothing.
            for (int segStart = groupStart; segStart < groupEnd;)
            {
                // Each run ends at the next line break inside the group or at the group's end. The
                // break character itself is never part of a span.
                int lf = text.IndexOfAny(['\n', '\r'], segStart, groupEnd - segStart);
                int runEnd = lf >= 0 ? lf : groupEnd;
                if (gaps.Any(g => g.Start < runEnd && g.End > segStart))
                {
                    output.Add(new HitSpan(segStart, runEnd - segStart));
                }

                segStart = runEnd + 1;
            }

            gaps.Clear();
        }

        // Sorting by start, then length, puts duplicates and overlaps right after the group they
        // extend, which the merge below relies on.
        foreach (HitSpan hit in hits.OrderBy(h => h.Start).ThenBy(h => h.Length))
        {
            int end = hit.Start + hit.Length;
            // A hit starting exactly at the group end touches it and merges without a crossed gap.
            if (groupStart >= 0 && hit.Start <= groupEnd)
            {
                // A duplicated or overlapping match extends the group instead of ending it.
                groupEnd = Math.Max(groupEnd, end);
                continue;
            }

            if (groupStart >= 0)
            {
                ReadOnlySpan<char> between = text.AsSpan(groupEnd, hit.Start - groupEnd);
                if (IsInternalSpacing(between))
                {
                    int newline = between.IndexOfAny('\n', '\r');
                    if (newline < 0 && GeometryConnects(page.Glyphs, groupEnd, hit.Start))
                    {
                        // Only spacing on one line between the hits: record the gap as crossed
                        // and extend the group over the new hit.
                        gaps.Add((groupEnd, hit.Start));
                        groupEnd = end;
                        continue;
                    }

                    // When the spacing opens with the break (newline == 0), there is nothing to
                    // take in. Example: for a hit at 0–3 in "123", two spaces, a line break,
                    // "456", this records gap (3,5) and emits span (0,5).
                    if (newline > 0)
                    {
                        // Spacing before the line break belongs to the group; the break ends it.
                        gaps.Add((groupEnd, groupEnd + newline));
                        groupEnd += newline;
                    }
                }
            }

            Flush();
            groupStart = hit.Start;
            groupEnd = end;
        }

        Flush();
        return output;
    }

    /// <summary>True when the text between two hits holds only tabs, line breaks, hyphens,
    /// dashes and space separators.</summary>
    private static bool IsInternalSpacing(ReadOnlySpan<char> text)
    {
        foreach (char ch in text)
        {
            if (!IsSeparator(ch))
            {
                return false;
            }
        }

        return true;

        static bool IsSeparator(char ch) =>
            ch is '\t' or '\n' or '\r' or '-' or '‐' or '‑' or '–'
            || char.GetUnicodeCategory(ch) == System.Globalization.UnicodeCategory.SpaceSeparator;
    }

    private static bool GeometryConnects(IReadOnlyList<Glyph> glyphs, int gapStart, int gapEnd)
    {
        Glyph? before = null;
        Glyph? after = null;
        // before ends up as the last glyph in list order that starts before the gap. after is the
        // first one starting at or past its end. Glyphs without text are skipped.
        foreach (Glyph glyph in glyphs)
        {
            if (glyph.TextLength > 0 && glyph.TextStart < gapStart)
            {
                before = glyph;
            }

            if (glyph.TextLength > 0 && glyph.TextStart >= gapEnd && after is null)
            {
                after = glyph;
            }
        }

        // With no glyph on one side there is no geometry to agree, so the gap stays uncrossed.
        if (before is not Glyph b || after is not Glyph c)
        {
            return false;
        }

        Quad first = b.Box;
        Quad last = c.Box;
        float dx = first.P1.X - first.P0.X;
        float dy = first.P1.Y - first.P0.Y;
        float length = MathF.Sqrt((dx * dx) + (dy * dy));
        // A zero-width first glyph falls back to the horizontal axis instead of dividing by zero.
        float ux = length > 0.0001f ? dx / length : 1;
        float uy = length > 0.0001f ? dy / length : 0;

        // Progression along the first glyph's direction, and offset perpendicular to it.
        float Along(PdfPoint p) => (p.X * ux) + (p.Y * uy);
        float Across(PdfPoint p) => (-p.X * uy) + (p.Y * ux);

        float height = MathF.Sqrt(
            ((first.P3.X - first.P0.X) * (first.P3.X - first.P0.X))
            + ((first.P3.Y - first.P0.Y) * (first.P3.Y - first.P0.Y)));

        // Advance from the end of the glyph before the gap to the start of the glyph after it.
        float advance = Math.Min(Along(last.P0), Along(last.P3))
            - Math.Max(Along(first.P1), Along(first.P2));
        // Distance between the two glyphs' midlines.
        float anchor = Math.Abs(
            ((Across(first.P0) + Across(first.P3)) / 2)
            - ((Across(last.P0) + Across(last.P3)) / 2));
        // Example: with a line height of 10, the next glyph may overlap by up to 5 or start up to
        // 10 ahead, with midlines at most 5 apart.
        return advance >= -(height / 2) && advance <= height && anchor <= (height / 2);
    }
}
