using System.Globalization;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.PdfFonts;
using Lornetec.Bind.Text;
using PdfPoint = Lornetec.Bind.Text.PdfPoint;

namespace Lornetec.Bind.Pdf;

/// <summary>
/// One page's mapping from output text to PDF content streams, and the reason it has none.
/// </summary>
internal sealed record LetterMap(int Page, ContentFrame? Root, IReadOnlyList<MappedGlyph> Glyphs, string? Error)
{
    public IReadOnlyList<MappedImage> Images { get; init; } = [];
    public IReadOnlyList<Hazard> Hazards { get; init; } = [];

    private GlyphId[]? glyphIds;

    /// <summary>Depth-first preorder.</summary>
    public IEnumerable<ContentFrame> Frames()
    {
        if (Root is null) yield break;
        // Children are pushed in order, so siblings are popped last first.
        var stack = new Stack<ContentFrame>([Root]);
        while (stack.TryPop(out var n))
        {
            yield return n;
            foreach (var c in n.Children) stack.Push(c);
        }
    }

    /// <summary>Pair letters with glyph records, or the first mismatch.</summary>
    public string? Reconcile(IReadOnlyList<Letter> letters) => Match(letters, out var why) is not null ? null : why;

    /// <summary>Each letter's index into Glyphs, in order. Null means mismatch (Reconcile says where).</summary>
    public int[]? Pair(IReadOnlyList<Letter> letters) => Match(letters, out _);

    private int[]? Match(IReadOnlyList<Letter> letters, out string? error)
    {
        var index = new int[letters.Count];
        var g = 0;
        for (var i = 0; i < letters.Count; i++)
        {
            // Before matching, the loop below skips combining glyphs whose text the previous
            // letter's value already contains after its first character.
            var l = letters[i];
            while (g < Glyphs.Count && i > 0 && IsLigatureSplit(Glyphs[g], letters[i - 1])) g++;
            // A single distinct CMap glyph replicates to every letter, stray ones included - so
            // otherwise-unmatched combining marks are absorbed in order while there is stamp left.
            while (g < Glyphs.Count && !EqualAt(Glyphs[g], l))
            {
                // Only a combining glyph in the previous letter's text sequence may be skipped.
                // Before the first letter nothing can be absorbed, so any leading mismatch fails.
                if (i <= 0 || Glyphs[g].TextSequence != letters[i - 1].TextSequence || !IsCombining(Glyphs[g].Unicode))
                {
                    error = $"letter {i} '{l.Value}' at {l.StartBaseLine} has no glyph (next is '{Glyphs[g].Unicode}' at {Glyphs[g].Origin})";
                    return null;
                }
                g++;
            }
            // Glyphs ran out before this letter found its match.
            if (g == Glyphs.Count)
            {
                error = $"letter {i} '{l.Value}' has no glyph";
                return null;
            }
            // Each glyph pairs with at most one letter, so the returned indices strictly increase.
            // The scan is greedy and never backtracks.
            index[i] = g++;
        }
        // Surplus glyphs must all be replicate-stamped combining marks.
        while (g < Glyphs.Count)
        {
            if (!IsCombining(Glyphs[g].Unicode))
            {
                error = $"glyph '{Glyphs[g].Unicode}' at {Glyphs[g].Origin} has no letter";
                return null;
            }
            g++;
        }
        error = null;
        return index;
    }

    /// <summary>Composing non-spacing / enclosing combiners: stamped once per letter they appear
    /// against. Ä in NFD is A + U+0308. Used to absorb replicate glyphs without swallowing a base.</summary>
    public static bool IsCombining(string s) =>
        s.Length > 0 && char.GetUnicodeCategory(s, 0) is UnicodeCategory.NonSpacingMark or UnicodeCategory.EnclosingMark;

    /// <summary>True when glyph and letter share a text sequence and a start baseline within 0.01.</summary>
    internal static bool EqualAt(MappedGlyph glyph, Letter letter) =>
        glyph.TextSequence == letter.TextSequence &&
        Math.Abs(glyph.Origin.X - letter.StartBaseLine.X) <= 0.01 &&
        Math.Abs(glyph.Origin.Y - letter.StartBaseLine.Y) <= 0.01;

    /// <summary>True when the letter's value extends this glyph's unicode - a ligature's
    /// constituent (fi letter against a lone ﬁ glyph). One letter, two glyphs, conceded split.</summary>
    internal static bool IsLigatureSplit(MappedGlyph glyph, Letter letter) =>
        glyph.TextSequence == letter.TextSequence && IsCombining(glyph.Unicode) &&
        letter.Value.Length > glyph.Unicode.Length && letter.Value.AsSpan(1).Contains(glyph.Unicode, StringComparison.Ordinal);

    /// <summary>Stable id for a glyph: the path of DoOp indices below the root frame, the op index,
    /// plus the glyph's ordinal within that op.</summary>
    public GlyphId IdOf(int glyph)
    {
        // Ids are built once for all glyphs on first call and cached.
        if (glyphIds is null)
        {
            var ids = new GlyphId[Glyphs.Count];
            var pathCache = new Dictionary<ContentFrame, string>();
            var n = new Dictionary<(ContentFrame Frame, int Op), int>();
            for (var i = 0; i < Glyphs.Count; i++)
            {
                var gl = Glyphs[i];
                if (!pathCache.TryGetValue(gl.Frame, out var path))
                    pathCache[gl.Frame] = path = string.Join('/', gl.Frame.Path().Skip(1).Select(f => f.DoOp));
                // The ordinal counts glyphs per (frame, op) in Glyphs order. For example, three
                // glyphs from op 5 get ordinals 0, 1 and 2.
                var k = n.GetValueOrDefault((gl.Frame, gl.Op));
                n[(gl.Frame, gl.Op)] = k + 1;
                ids[i] = new GlyphId(path, gl.Op, k);
            }
            glyphIds = ids;
        }
        return glyphIds[glyph];
    }
}

/// <summary>PDF-side shape of a glyph from the token stream.</summary>
internal sealed record GlyphShape(IFont Font, int Code, TransformationMatrix ToUser, PdfRectangle? Type3Bounds)
{
    public Quad? Ink()
    {
        // Type3 bounds take precedence over the font outline.
        if (Type3Bounds is { } bounds) return ToQuad(ToUser, bounds);
        if (!Font.TryGetNormalisedPath(Code, out var path) || path.Count == 0) return null;
        // Subpaths that yield no bounding rectangle are dropped.
        var bb = path.Select(p => p.GetBoundingRectangle()).OfType<PdfRectangle>().ToList();
        // The union of the subpath boxes is transformed as a whole. The result is a quad because
        // the matrix may rotate or skew it.
        return bb.Count == 0 ? null : ToQuad(ToUser, new PdfRectangle(bb.Min(b => b.Left), bb.Min(b => b.Bottom), bb.Max(b => b.Right), bb.Max(b => b.Top)));
    }

    public static Quad ToQuad(TransformationMatrix m, PdfRectangle r)
    {
        PdfPoint P(double x, double y)
        {
            var p = m.Transform(new UglyToad.PdfPig.Core.PdfPoint(x, y));
            // Coordinates are narrowed to float.
            return new PdfPoint((float)p.X, (float)p.Y);
        }
        // Corners go bottom-left, bottom-right, top-right, top-left in glyph space.
        return new(P(r.Left, r.Bottom), P(r.Right, r.Bottom), P(r.Right, r.Top), P(r.Left, r.Top));
    }
}
