using Lornetec.Bind.Types;
using System.Text;

namespace Lornetec.Bind.Text;

/// <summary>
/// Finding the repeated first or last lines of pages, as candidate page numbers and running headers.
/// </summary>
public static class Furniture
{
    /// <summary>
    /// The outermost part of the page a line must appear in, as a fraction of the page height.
    /// </summary>
    public const float Band = 0.12f;

    /// <summary>
    /// The global line indexes of the furniture, the candidates alone.
    /// </summary>
    public static HashSet<(int, int)> Lines(DocumentText document)
    {
        var lines = new HashSet<(int, int)>();
        foreach ((int page, int line) in Bands(document).Keys)
            lines.Add((page, line));
        return lines;
    }

    /// <summary>
    /// The candidate lines and where on the page each is. A line is a candidate when its shape
    /// (its digits masked, whitespace collapsed) is one that more than one page shapes the same
    /// way as, and when its middle is inside the narrow band the <see cref="Band"/> names, at
    /// the top or the bottom.
    /// </summary>
    public static Dictionary<(int, int), HitPosition> Bands(DocumentText document)
    {
        // The band letter is prefixed to the shape, so the same text at the top of one page and
        // the bottom of another does not pair up.
        var lined = new List<(int Page, int Line, char Band, string Shape)>();
        for (int p = 0; p < document.Pages.Count; p++)
            foreach ((int line, string text, char band) in Lines(document.Pages[p]))
                lined.Add((p, line, band, band + text));

        // A shape repeated across pages is furniture; a shape on one page is just prose.
        var count = lined.GroupBy(c => c.Shape)
                         .ToDictionary(g => g.Key, g => g.Select(c => c.Page).Distinct().Count());
        // The count is of distinct pages, so a shape repeated on a single page alone is not
        // furniture.
        return lined.Where(c => count[c.Shape] >= 2)
                    .ToDictionary(c => (c.Page, c.Line),
                                  c => c.Band == 'T' ? HitPosition.Header : HitPosition.Footer);
    }

    private static IEnumerable<(int Line, string Text, char Band)> Lines(PageText page)
    {
        PageSize size = page.Size;
        // A zero or negative height would make y meaningless, so such a page gives no candidates.
        if (size.Height <= 0f) yield break;
        int line = 0, start = 0, g = 0;
        // Running to Length inclusive closes the last line even when the page text does not end in
        // a newline.
        for (int i = 0; i <= page.Text.Length; i++)
        {
            if (i < page.Text.Length && page.Text[i] != '\n') continue;

            float top = float.MaxValue, bottom = float.MinValue;
            // Glyphs are consumed in order and g is never reset, so this relies on them being
            // sorted by TextStart; every glyph starting before this newline falls to this line or
            // was taken by an earlier one.
            for (; g < page.Glyphs.Count && page.Glyphs[g].TextStart < i; g++)
            {
                Glyph font = page.Glyphs[g];
                if (font.TextLength == 0) continue;
                Quad q = font.Box;
                top = Math.Min(top, Math.Min(Math.Min(q.P0.Y, q.P1.Y), Math.Min(q.P2.Y, q.P3.Y)));
                bottom = Math.Max(bottom, Math.Max(Math.Max(q.P0.Y, q.P1.Y), Math.Max(q.P2.Y, q.P3.Y)));
            }
            // Only true when a glyph with text gave a box; a line with no such glyph is never a
            // candidate.
            if (top <= bottom)
            {
                float y = (top + bottom) / 2f / size.Height;
                // A high y counts as the top. With Band 0.12 and a height of 800, a line whose
                // middle is at y ≥ 704 is 'T' and one at y ≤ 96 is 'B'.
                char? band = y >= 1f - Band ? 'T' : y <= Band ? 'B' : null;
                if (band != null)
                    yield return (line, Mask(page.Text.AsSpan(start, i - start)), band.Value);
            }

            // Every line is counted, including skipped ones, so the indexes stay the same line
            // numbers JoinedText counts from the page start.
            line++;
            start = i + 1;
        }
    }

    /// <summary>
    /// The shape of a line for the comparison: digit runs as one '#' (so "1" and "234" match),
    /// whitespace collapsed so a column of spaces reads as a gap. Two different lines may share a
    /// shape; deciding that that is harmless is the caller's business.
    /// </summary>
    private static string Mask(ReadOnlySpan<char> line)
    {
        // "Page 12 of 40" and "Page 3 of 40" both become "Page # of #".
        var sb = new StringBuilder(line.Length);
        foreach (char c in line)
            if (!char.IsDigit(c)) sb.Append(c);
            else if (sb.Length == 0 || sb[sb.Length - 1] != '#') sb.Append('#');
        return JoinedText.Collapse(sb.ToString());
    }
}
