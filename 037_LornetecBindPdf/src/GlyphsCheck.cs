using Lornetec.Bind.Pdf.Verify;
using Lornetec.Bind.Text;
using UglyToad.PdfPig;

namespace Lornetec.Bind.Pdf;

/// <summary>
/// <c>glyphs</c> — text still drawn where the original's letters were removed.
///
/// Two readers, PdfPig and PDFium, read the output's drawing operators. Every glyph either
/// of them finds inside a removed area is a finding. A page that PdfPig cannot reconcile is
/// a finding too.
/// </summary>
public sealed class GlyphsCheck : IVerificationCheck
{
    public string Id => "glyphs";

    public bool NeedsPdfium => true;

    public CheckResult Run(VerifyContext context, PageRange pages, CancellationToken ct)
    {
        var findings = new List<CheckFinding>();

        // What the original page draws inside each removed region.
        var original = new List<(int Page, (List<Quad> Letters, List<Quad> Marks) Areas)>();
        foreach (var page in pages.Pages())
        {
            VerifyGeometry.PerPage(findings, page, () =>
            {
                var (letters, marks) = VerifyGeometry.GlyphAreasOn(context, page);
                // Such a page joins neither reading, so it yields only this finding.
                if (marks is null)
                {
                    // A mark names a glyph the page doesn't draw. There is no letter to look
                    // for.
                    findings.Add(new(page, "unreadable", default, "original: a mark names a glyph the page doesn't draw"));
                    return;
                }
                if (letters.Count > 0 || marks.Count > 0) original.Add((page, (letters, marks)));
            });
        }

        // With no removed area on any page, neither reader opens the output and only the per-page
        // findings are returned.
        if (original.Count == 0) return new(Id, findings, Array.Empty<CheckFinding>());

        // When this yields a value, both readers read its first item instead of the output.
        var texts = BindText.Without(context, original.Select(o => o.Page));

        using (var source = PdfDocument.Open(context.Original.Path))
        using (var doc = texts is { } o1
            ? PdfDocument.Open(o1.Item1)
            : PdfDocument.Open(context.Output.Path))
        {
            foreach (var (page, areas) in original)
            {
                ct.ThrowIfCancellationRequested();
                var removedGlyphs = GlyphHitTest.Prepare(areas.Letters);
                var marks = areas.Marks;
                Func<MappedGlyph, bool> removed = g =>
                    removedGlyphs.Any(r => GlyphHitTest.Hits(g, r))
                    || marks.Any(c => GlyphHitTest.Contains(c, GlyphHitTest.Centre(g.Box)));

                // Cells come from the original, not the output, so a combining mark left in the
                // output over a removed letter is found even when its centre lies outside every
                // removed area. If the original page cannot be reconciled, the list is empty and
                // only direct hits count.
                var hit = RemovedLetterCells(source, page, removed);

                try
                {
                    // A refused page becomes one finding and the remaining pages are still read.
                    foreach (var g in Reconciled(doc, page).Glyphs)
                        if (removed(g))
                            findings.Add(new(page, "glyph", g.Box, $"PdfPig '{g.Unicode}'"));
                        else if (IsMarkOn(g, hit))
                            findings.Add(new(page, "glyph", g.Box, $"PdfPig '{g.Unicode}' mark of a removed letter"));
                }
                catch (RefusedException e)
                {
                    findings.Add(new(page, "unreadable", default, $"PdfPig: {e.Detail}"));
                }
            }
        }

        using var pdfium = (texts is { } o2
            ? PdfiumFile.Open(o2.Item1, Path.GetFileName(context.Output.Path))
            : PdfiumFile.Open(context.Output.Path));

        // Where a narrowed copy was read, it has to read the same as the output itself.
        if (texts is { } o)
        {
            // The output is opened on its own here, so the narrowed copy can be cross-checked
            // against it.
            using var viewer = PdfiumFile.Open(context.Output.Path);
            findings.AddRange(BindText.SameReading(viewer, pdfium, o.Item2));
        }

        foreach (var (number, areas) in original)
        {
            ct.ThrowIfCancellationRequested();
            using var page = pdfium.Page(number);

            // Each glyph showing where one of this page's removed areas is: its ink box
            // against the letter areas, its centre against the mark areas.
            foreach (var (unicode, box) in page.Glyphs())
            {
                // PDFium boxes are tested by plain overlap with the letter areas. Marks of removed
                // letters are not looked for here.
                bool letter = areas.Letters.Any(r => r.Overlaps(box));
                bool mark = areas.Marks.Any(c => GlyphHitTest.Contains(c, GlyphHitTest.Centre(box)));
                if (letter || mark)
                    findings.Add(new(number, "glyph", box, $"PDFium '{unicode}'"));
            }
        }

        return new(Id, findings, Array.Empty<CheckFinding>());
    }

    /// <summary>
    /// The cells of the original's letters that fall in a page's removed areas; none when the
    /// page cannot be reconciled.
    /// </summary>
    private static List<Quad> RemovedLetterCells(PdfDocument doc, int page, Func<MappedGlyph, bool> removed)
    {
        try { return LetterCells(Reconciled(doc, page).Glyphs.Where(removed)); }
        catch (RefusedException) { return new(); }
    }

    /// <summary>
    /// Combining glyphs are left out so that only base letters form cells.
    /// </summary>
    internal static List<Quad> LetterCells(IEnumerable<MappedGlyph> glyphs)
        => GlyphHitTest.Prepare(glyphs.Where(g => !LetterMap.IsCombining(g.Unicode)).Select(g => g.Box));

    /// <summary>
    /// A combining glyph whose ink box centre falls inside one of the removed letters' cells.
    /// </summary>
    internal static bool IsMarkOn(MappedGlyph g, List<Quad> cells)
    {
        // Matched by the ink box's centre against the cells, not by whole-box overlap.
        return LetterMap.IsCombining(g.Unicode) && cells.Any(c => GlyphHitTest.Contains(c, GlyphHitTest.Centre(g.Box)));
    }

    internal static LetterMap Reconciled(PdfDocument doc, int page)
    {
        var map = LetterMaps.Walk(doc, page);
        var difference = map.Reconcile(doc.GetPage(page).Letters);
        // A non-null difference means PdfPig's letters disagree with the walked map.
        return difference is null ? map : throw new RefusedException("letterMapMismatch", difference);
    }
}
