/*
 * Reads an assembled PDF back and checks it against its request and its source files, appending
 * every problem as a CheckFinding to one shared list that Verify returns. The output is opened
 * twice: through the QPDF wrapper for objects such as page handles and annotations, and through
 * PdfPig for drawn paths, letters, bookmarks and metadata. Each page taken from a source file is
 * compared with its source page. Where that page has redactions, each area must carry a box of the
 * requested style, and nothing new may show inside it. Search terms are then looked for across
 * output surfaces and request texts, front-matter pages are scanned for leftover template tokens,
 * and when front matter exists each index link is matched to its expected rectangle, target page,
 * printed title and pages.
 */
using System.Globalization;
using Lornetec.Bind.Pdf;
using Lornetec.Bind.Pdf.Verify;
using Lornetec.Bind.Text;
using Lornetec.PDF.Qpdf;
using Lornetec.PDF.Qpdf.Models;
using Lornetec.Utilities.NetStandard.Files;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Graphics;
using UglyToad.PdfPig.Graphics.Colors;
using UglyToad.PdfPig.Outline;
using UglyToad.PdfPig.Tokens;
using PdfPoint = UglyToad.PdfPig.Core.PdfPoint;

namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>Reads an assembled document back and checks it against its request and its sources.</summary>
internal static partial class AssemblyVerifier
{
    /// <summary>
    /// Appended, after a space, to a termInOutput finding when the term found also occurs in a text
    /// the request supplies as a field.
    /// </summary>
    public const string FieldMark = " field";


    public static AssemblyVerification Verify(
        string path, AssemblyRequest request, CompiledQuery terms,
        IReadOnlyList<EntryPlacement> entries,
        IReadOnlyList<PageSource> pages,
        IReadOnlyList<PlacedStamp> stamps,
        IReadOnlyList<IndexLink> links,
        IReadOnlyDictionary<string, TitleCell> titleCells,
        int frontMatterPages,
        CancellationToken ct,
        IReadOnlyList<string>? bookmarkPack = null,
        IReadOnlyList<string>? coverPack = null)
    {
        var findings = new List<CheckFinding>();
        // Every entry in the request tree keyed by Id; ToDictionary throws if two entries share an
        // Id.
        var byId = Entries(request.Root).ToDictionary(e => e.Id);

        using var qpdf = QPdfDoc.Load(new FilePath(path));
        using var pig = PdfDocument.Open(path);

        // Each source file is opened once, keyed by its exact path, however many output pages come
        // from it; the PageIntegrity instance is shared by all pages of that source.
        var sources = new Dictionary<string, (QPdfDoc qpdf, PdfDocument pig, PageIntegrity integrity)>(
            StringComparer.Ordinal);
        try
        {
            // Pages with no source path are skipped.
            foreach (var p in pages.Where(p => p.Path is not null))
            {
                // Cancellation is checked once per source page.
                ct.ThrowIfCancellationRequested();

                if (!sources.TryGetValue(p.Path!, out var src))
                {
                    sources[p.Path!] = src = (QPdfDoc.Load(new FilePath(p.Path!)), PdfDocument.Open(p.Path!), new PageIntegrity());
                }

                VerifyGeometry.PerPage(findings, p.Page, () =>
                {
                    // SourcePage and Page are 1-based; the QPDF wrapper indexes pages from 0,
                    // hence the minus one, while PdfPig's GetPage takes the 1-based number
                    // directly. A page with a path is assumed to have a SourcePage.
                    var sourcePage = src.qpdf.GetPage(p.SourcePage!.Value - 1);
                    var targetPage = qpdf.GetPage(p.Page - 1);

                    // A non-null result is the integrity check's description of a change and
                    // becomes a pageChanged finding.
                    var problem = src.integrity.Check(targetPage, sourcePage, p.Shrink);
                    if (problem is not null)
                        findings.Add(new CheckFinding(p.Page, "pageChanged", null, problem));

                    // The entry's content is cast to Prepared, so it must be that kind; redactions
                    // are keyed by 1-based source page number, and a page without one needs no
                    // further checks.
                    var redaction = ((EntryContent.Prepared)byId[p.EntryId].Content).Redactions.GetValueOrDefault(p.SourcePage!.Value);
                    if (redaction is null)
                        return;

                    var areas = RedactionAreas(redaction, targetPage, p);
                    // The page of the assembled output, read with PdfPig.
                    var source = pig.GetPage(p.Page);
                    // Filled paths with a fill colour; both the box check and the content check
                    // work on this same list and its order.
                    var redrawn = source.Paths.Where(x => x.IsFilled && x.FillColor is not null).ToList();

                    CheckBoxes(findings, request.Box, p, areas, redrawn);
                    CheckAddedAnnotations(findings, p, areas, targetPage, sourcePage);

                    // Only the separate areas are checked for new content; a whole-page redaction
                    // is checked only for its box and for added annotations.
                    if (areas.Areas.Count > 0)
                        CheckRedrawnContent(findings, request, p, areas, redrawn, source, src.pig, p.SourcePage!.Value);
                });
            }

            // Runs inside the try so that source outlines are read before the finally block
            // disposes the source documents.
            CheckTerms(findings, request, terms, pig, stamps, frontMatterPages,
                sources.Values.Select(s => s.pig), bookmarkPack ?? [], coverPack ?? []);

            CheckTemplateTokens(findings, request, pig, frontMatterPages);

            // a further check on (findings, qpdf, frontMatterPages) ran here: its method (Yqjfw8a3t2) is declared nowhere in the project

            #region If there was a front matter, then the index rows agree with the link rectangles.

            if (request.FrontMatter is not null)
            {
               // The pages column is checked only when an index exists and lists
               // IndexColumn.Pages. Title lines are worked out for the title cells of linked
               // entries, relative to the output file's folder.
               CheckIndexLinks(
                   findings,
                   qpdf, pig, byId, entries, links,
                   frontMatterPages, request.FrontMatter.Index?.Columns.Contains(IndexColumn.Pages) ?? false,
                   titleCells,
                   DrawnTitles.Of(links.Select(l => titleCells.GetValueOrDefault(l.EntryId)).OfType<TitleCell>(),
                                  request.Paper, System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path))!, ct)
               );
            }

            #endregion
        }
        finally
        {
            // Disposes every cached source pair; the output documents are disposed by their using
            // declarations when the method returns.
            foreach (var (q, g, _) in sources.Values)
            {
                q.Dispose();
                g.Dispose();
            }
        }

        return new AssemblyVerification(findings);
    }


    /// <summary>The redaction areas of a source page in the target's display space, with the page's shrink applied.</summary>
    private static (List<Extent> Areas, Extent? Page) RedactionAreas(SourceRedaction redaction, QPdfPage target, PageSource source)
    {
        // Each redaction quad is turned into an extent, mapped into the target page's display
        // space, then moved by the page's shrink; a whole-page redaction becomes the full display
        // page moved by the shrink alone.
        var paper = DisplaySpace.Of(target);
        // Shrink holds six affine coefficients; with none the identity is used.
        var shift = source.Shrink is { } f ? new Affine(f[0], f[1], f[2], f[3], f[4], f[5]) : Affine.Identity;

        var marks = redaction.Areas.Select((Quad r) =>
        {
            var box = Extent.Of(r);
            box = box.Transform(paper.ToDisplay);
            box = box.Transform(shift);
            return box;
        }).ToList();

        var page = redaction.WholePage
            ? new Extent(0, 0, paper.Width, paper.Height).Transform(shift)
            : (Extent?)null;

        return (marks, page);
    }


    /// <summary>Every redaction area has a box of the requested style drawn on it.</summary>
    private static void CheckBoxes(List<CheckFinding> findings, BoxStyle style, PageSource p,
        (List<Extent> Areas, Extent? Page) areas, List<PdfPath> redrawn)
    {
        // Bounding rectangles of every path that has the box style; each is assumed to have a
        // bounding rectangle.
        var drawn = redrawn.Where(x => IsBox(x, style)).Select(x => x.GetBoundingRectangle()!.Value).Select(Extent.Of).ToList();

        // The whole-page extent, when present, is checked like any other area. An area with no box
        // within half a point on every edge gives boxMissing with its corners, for example
        // "10,20.5 110,40".
        foreach (var mark in areas.Areas.Concat(areas.Page is { } v ? [v] : []))
        {
            if (!drawn.Any(d => Near(d, mark)))
                findings.Add(new CheckFinding(p.Page, "boxMissing", null,
                    FormattableString.Invariant($"{mark.X0:0.#},{mark.Y0:0.#} {mark.X1:0.#},{mark.Y1:0.#}")));
        }
    }

    /// <summary>An annotation touching a redaction area that the source page didn't have at the same place.</summary>
    private static void CheckAddedAnnotations(List<CheckFinding> findings, PageSource p, (List<Extent> Areas, Extent? Page) areas,
        QPdfPage target, QPdfPage source)
    {
        // The whole-page extent joins the areas; with no areas or no annotation array there is
        // nothing to check.
        var mask = areas.Page is not { } whole ? areas.Areas : [.. areas.Areas, whole];
        if (mask.Count == 0 || target.Annots is null) return;

        var paper = DisplaySpace.Of(target);
        var shift = p.Shrink is { } f ? new Affine(f[0], f[1], f[2], f[3], f[4], f[5]) : Affine.Identity;
        // Source annotation rectangles go through display space and then the shrink, so they can
        // be compared with output rectangles, which need only display space.
        var old = AnnotationRects(source).Select(a => a.At.Transform(paper.ToDisplay).Transform(shift)).ToList();

        // An output annotation that touches any area and matches no source rectangle to within
        // 0.01 on all four edges is reported by its subtype.
        foreach (var (text, rect) in AnnotationRects(target))
        {
            var box = rect.Transform(paper.ToDisplay);
            if (mask.Any(a => a.Intersects(box)) &&
                !old.Any(o => Same(o.X0, box.X0) && Same(o.Y0, box.Y0) && Same(o.X1, box.X1) && Same(o.Y1, box.Y1)))
                findings.Add(new CheckFinding(p.Page, "addedInRect", null, text));
        }
    }

    /// <summary>The subtype and rectangle of every annotation on the page.</summary>
    private static IEnumerable<(string Text, Extent At)> AnnotationRects(QPdfPage page)
    {
        // Only dictionary items are read; an annotation without a four-number /Rect is skipped,
        // and its subtype loses its leading slash or falls back to "annot".
        foreach (var d in page.Annots?.Items.OfType<QPdfDict>() ?? [])
        {
            if (!d.TryGetValue<QPdfArray>("/Rect", out var rect) || rect.Length != 4)
                continue;

            yield return (
                d.GetValueOrDefault<QPdfName>("/Subtype")?.Value.TrimStart('/') ?? "annot",
                Extent.Around([(rect[0].ReadNumber(), rect[1].ReadNumber()), (rect[2].ReadNumber(), rect[3].ReadNumber())]));
        }
    }

    /// <summary>A filled, unstroked rectangle of the box's fill colour.</summary>
    private static bool IsBox(PdfPath path, BoxStyle style)
    {
        // One closed subpath, filled but not stroked, in the box fill colour, built only from
        // moves, lines and closes.
        if (!path.IsFilled || path.IsStroked || !SameColour(path.FillColor, style.Fill) || path.Count != 1 || !path[0].IsClosed())
            return false;

        if (!path[0].Commands.All(c => c is PdfSubpath.Move or PdfSubpath.Line or PdfSubpath.Close))
            return false;

        // The move and line points, rounded to two decimals, must give exactly four distinct
        // corners: a move to (0,0) with lines to (10,0), (10,5), (0,5) and back to (0,0) gives
        // four and passes; a triangle gives three and fails.
        return path[0].Commands
            .Select(c => c switch
            {
                PdfSubpath.Move m => (PdfPoint?)m.Location,
                PdfSubpath.Line l => l.To,
                _ => null,
            })
            .OfType<PdfPoint>()
            .Select(pt => (Math.Round(pt.X, 2), Math.Round(pt.Y, 2)))
            .Distinct()
            .Count() == 4;
    }

    /// <summary>
    /// True when all four edges differ by less than half a point.
    /// </summary>
    private static bool Near(Extent a, Extent b)
        => Math.Abs(a.X0 - b.X0) < 0.5 && Math.Abs(a.Y0 - b.Y0) < 0.5 && Math.Abs(a.X1 - b.X1) < 0.5 && Math.Abs(a.Y1 - b.Y1) < 0.5;

    /// <summary>
    /// True when inner lies within outer, allowing 0.05 on each edge.
    /// </summary>
    private static bool Contains(Extent outer, Extent inner)
        => outer.X0 <= inner.X0 + 0.05 && outer.Y0 <= inner.Y0 + 0.05 && outer.X1 >= inner.X1 - 0.05 && outer.Y1 >= inner.Y1 - 0.05;

    /// <summary>
    /// rgb is packed as 0xRRGGBB and each channel is compared on the 0 to 1 scale within 0.01;
    /// 0xFF8000 gives 1, about 0.502, and 0. A missing colour or a pattern never matches.
    /// </summary>
    private static bool SameColour(IColor? colour, uint rgb)
    {
        if (colour is null || colour.ColorSpace == ColorSpace.Pattern)
            return false;

        var (r, g, b) = colour.ToRGBValues();
        return Math.Abs(r - ((rgb >> 16) & 255u) / 255d) < 0.01
            && Math.Abs(g - ((rgb >> 8) & 255u) / 255d) < 0.01
            && Math.Abs(b - (rgb & 255u) / 255d) < 0.01;
    }

    /// <summary>
    /// Paths and letters inside a redaction area that were neither drawn over by its box nor carried over from the
    /// source page at the same place.
    /// </summary>
    private static void CheckRedrawnContent(List<CheckFinding> findings, AssemblyRequest request, PageSource p,
        (List<Extent> Areas, Extent? Page) marks, List<PdfPath> paths, Page page, PdfDocument sourceDoc, int sourcePage)
    {
        // Paths are identified by their index in paint order, because a later path hides an
        // earlier one.
        var areas = marks.Areas;
        var shift = p.Shrink is { } f ? new Affine(f[0], f[1], f[2], f[3], f[4], f[5]) : Affine.Identity;
        var bounds = paths.Select(x => Extent.Of(x.GetBoundingRectangle()!.Value)).ToList();

        // A reason label is the path painted straight after a box: filled, unstroked, in the label
        // colour, inside the area grown by half a point, and with its centre within 1.5 points of
        // the area's centre across. For an area from 100 to 200 and a label from 140 to 162 the
        // centres differ by 1, so it passes. The index test guards i + 1 running past the end.
        bool IsLabel(int i, int k)
            => request.ReasonLabels && i < paths.Count && paths[i].IsFilled && !paths[i].IsStroked
               && SameColour(paths[i].FillColor, request.Box.LabelColour)
               && Contains(areas[k].Inflate(0.5), bounds[i])
               && Math.Abs((bounds[i].X0 + bounds[i].X1 - areas[k].X0 - areas[k].X1) / 2d) <= 1.5;

        // For each area k, the indices of box-style paths whose bounds are near it.
        var boxesAt = Enumerable.Range(0, areas.Count)
            .Select(k => Enumerable.Range(0, paths.Count).Where(i => IsBox(paths[i], request.Box) && Near(bounds[i], areas[k])).ToList())
            .ToArray();

        // Every box, and any label following it, is left out when looking for content under an
        // area.
        var drawnBoxes = new HashSet<int>();
        for (var k = 0; k < areas.Count; k++)
        {
            foreach (var i in boxesAt[k])
            {
                drawnBoxes.Add(i);
                if (IsLabel(i + 1, k))
                    drawnBoxes.Add(i + 1);
            }
        }

        var covering = new HashSet<int>();
        for (var k = 0; k < areas.Count; k++)
        {
            // The last index of any other path that touches area k, or -1. Only boxes painted
            // after it cover the area: with content at 3 and 7 and boxes at 5 and 9, only 9
            // counts.
            var lastContent = Enumerable.Range(0, paths.Count)
                .LastOrDefault(i => !drawnBoxes.Contains(i) && areas[k].Intersects(bounds[i]), -1);

            foreach (var i in boxesAt[k].Where(i => i > lastContent))
            {
                covering.Add(i);
                // A label counts as covering only if it follows a covering box.
                if (drawnBoxes.Contains(i + 1) && IsLabel(i + 1, k))
                    covering.Add(i + 1);
            }
        }

        // Built once, on the first path that needs it: bounding boxes of the source page's filled
        // paths, moved by the shrink into output space.
        List<Extent>? sourcePaths = null;
        for (var i = 0; i < paths.Count; i++)
        {
            var box = bounds[i];
            // Covering boxes and their labels, and paths touching no area, are not checked.
            if (covering.Contains(i) || !areas.Any(r => r.Intersects(box)))
                continue;

            sourcePaths ??= sourceDoc.GetPage(sourcePage).Paths
                .Where(x => x.IsFilled && x.FillColor is not null)
                .Select(x => Extent.Of(x.GetBoundingRectangle()!.Value).Transform(shift))
                .ToList();

            // A path in an area with no source path within half a point of it is reported as
            // added.
            if (!sourcePaths.Any(o => Near(o, box)))
                findings.Add(new CheckFinding(p.Page, "addedInRect", null, "path"));
        }

        // Whitespace and watermark letters are skipped; any other letter touching an area must
        // match a source letter with the same value whose centre is within half a point on each
        // axis.
        Dictionary<(string, int, int), List<(double, double)>>? sourceLetters = null;
        foreach (var letter in page.Letters)
        {
            if (string.IsNullOrWhiteSpace(letter.Value) || IsWatermark(letter, request.Watermark))
                continue;

            var at = Extent.Of(letter.BoundingBox);
            if (!areas.Any(a => a.Intersects(at)))
                continue;

            sourceLetters ??= LetterIndex(sourceDoc.GetPage(sourcePage), shift);

            var (x, y) = Centre(letter);
            var found = false;
            // The source index is keyed by whole-point cells, so the 3 by 3 cells around the
            // letter's cell are searched: a centre at (10.9, 20.2) finds a source letter at (11.3,
            // 20.1) in cell (11, 20) when dx is 1.
            for (var dx = -1; dx <= 1 && !found; dx++)
            {
                for (var dy = -1; dy <= 1 && !found; dy++)
                {
                    found = sourceLetters.TryGetValue((letter.Value, (int)Math.Floor(x) + dx, (int)Math.Floor(y) + dy), out var near)
                            && near.Any(o => Math.Abs(o.Item1 - x) < 0.5 && Math.Abs(o.Item2 - y) < 0.5);
                }
            }

            if (!found)
                findings.Add(new CheckFinding(p.Page, "addedInRect", null, letter.Value));
        }
    }

    /// <summary>The page's visible letters by value and whole-point cell of their shifted centre.</summary>
    private static Dictionary<(string, int, int), List<(double, double)>> LetterIndex(Page page, Affine shift)
    {
        // Source letters are grouped by value and by the floor of their shifted centre; each list
        // keeps the exact shifted centres for the half-point comparison.
        var index = new Dictionary<(string, int, int), List<(double, double)>>();
        foreach (var letter in page.Letters.Where(l => !string.IsNullOrWhiteSpace(l.Value)))
        {
            var (x, y) = Centre(letter);
            var at = shift.Apply(x, y);
            var key = (letter.Value, (int)Math.Floor(at.Item1), (int)Math.Floor(at.Item2));

            if (!index.TryGetValue(key, out var list))
                index[key] = list = [];

            list.Add(at);
        }

        return index;
    }

    /// <summary>
    /// Middle of the letter's bounding box.
    /// </summary>
    private static (double X, double Y) Centre(Letter l)
        => ((l.BoundingBox.Left + l.BoundingBox.Right) / 2d, (l.BoundingBox.Bottom + l.BoundingBox.Top) / 2d);

    /// <summary>
    /// A letter of the watermark's size, within half a point, whose value occurs in the watermark
    /// text is taken as watermark wherever it sits on the page.
    /// </summary>
    private static bool IsWatermark(Letter letter, WatermarkRule? watermark)
        => watermark is not null
           && Math.Abs(letter.PointSize - watermark.SizePt) < 0.5
           && watermark.Text.Contains(letter.Value, StringComparison.Ordinal);


    /// <summary>Search terms found anywhere in the output: front matter text, stamps, bookmarks, metadata and the request's own texts.</summary>
    private static void CheckTerms(List<CheckFinding> findings, AssemblyRequest request, CompiledQuery terms, PdfDocument pig,
        IReadOnlyList<PlacedStamp> stamps, int frontMatterPages, IEnumerable<PdfDocument> sources,
        IReadOnlyList<string> bookmarkPack, IReadOnlyList<string> coverPack)
    {
        // Only plain term criteria are kept; if none remain, no term checks run.
        var kept = terms.Criteria.OfType<Criterion.Term>().ToList();
        var search = new TermSearch(terms with { Criteria = [.. kept] });
        if (search.IsEmpty)
            return;

        // Terms that also occur in the request's field texts; a later hit on such a term gets
        // FieldMark unless the caller states the field flag.
        var fieldHits = FieldTexts(request).SelectMany(s => search.Find(s)).Select(h => h.Item1).ToHashSet(StringComparer.Ordinal);

        // Empty or null text is ignored; each hit gives one finding such as "stamp Smith field".
        // Page 0 marks surfaces that belong to the whole document.
        void Report(int page, string surface, string? text, bool? field = null)
        {
            if (string.IsNullOrEmpty(text))
                return;

            foreach (var hit in search.Find(text))
                findings.Add(new CheckFinding(page, "termInOutput", null,
                    surface + " " + hit.Item1 + ((field ?? fieldHits.Contains(hit.Item1)) ? FieldMark : "")));
        }

        for (var n = 1; n <= frontMatterPages; n++)
            Report(n, "frontMatter", TermsCheck.PageText(pig.GetPage(n)).Item1);

        foreach (var stamp in stamps)
            Report(stamp.Page, "stamp", stamp.Text);

        if (pig.TryGetBookmarks(out var bookmarks, false))
        {
            foreach (var node in Flatten(bookmarks.Roots))
                Report(0, "bookmark", node.Title);
        }

        // Only string values in the information dictionary are searched; any other token gives
        // null and is ignored.
        foreach (var (key, value) in pig.Information.DocumentInformationDictionary?.Data ?? new Dictionary<string, IToken>())
            Report(0, "info/" + key, (value as StringToken)?.Data);

        Report(0, "fileName", request.FileName);

        // Titles, section titles and cover texts are always marked as fields; every other request
        // surface never is.
        foreach (var (surface, text) in RequestTexts(request))
            Report(0, "request/" + surface, text, surface is "title" or "sectionTitle" or "cover");

        // A stamp's pack text is searched when it has one, otherwise the stamp text.
        foreach (var stamp in stamps)
            Report(stamp.Page, "request/stamp", stamp.PackText ?? stamp.Text, false);

        foreach (var text in bookmarkPack)
            Report(0, "request/bookmark", text, false);

        // Each cover pack text is reported against page i + 1.
        for (var i = 0; i < coverPack.Count; i++)
            Report(i + 1, "request/template", coverPack[i], false);

        // Source documents without bookmarks are skipped.
        foreach (var source in sources)
        {
            if (!source.TryGetBookmarks(out var outline, false))
                continue;

            foreach (var node in Flatten(outline.Roots))
                Report(0, "request/sourceOutline", node.Title, false);
        }
    }

    /// <summary>The texts the request supplies as fields: titles, cover details, parties, the document title and the file name.</summary>
    private static IEnumerable<string> FieldTexts(AssemblyRequest request)
    {
        var cover = request.FrontMatter?.Cover;
        // Null texts are dropped by OfType; the file name counts without its extension.
        var texts = Nodes(request.Root).Select(n => n.Title)
            .Concat(cover is null ? [] : new[] { cover.Court, cover.CaseNumber, cover.CaseTitle, cover.Hearing, cover.BundleTitle, cover.PreparedBy });
        var parties = cover?.Parties.SelectMany(p => new[] { p.Name, p.Role }) ?? [];

        return texts.Concat(parties)
            .Concat([request.Properties?.Title, System.IO.Path.GetFileNameWithoutExtension(request.FileName)])
            .OfType<string>();
    }

    #region Every front-matter token resolves.

    /// <summary>
    /// A known template token left on a front-matter page is a finding; an unknown one only when none of the
    /// request's own texts holds it.
    /// </summary>
    private static void CheckTemplateTokens(List<CheckFinding> findings, AssemblyRequest request, PdfDocument pig, int frontMatterPages)
    {
        // Request texts containing a brace, which may legitimately print a brace-wrapped word.
        var labels = RequestTexts(request).Select(t => t.Text).OfType<string>()
            .Where(s => s.Contains('{', StringComparison.Ordinal)).ToList();

        // Each distinct leftover token on a front-matter page is checked once per page.
        for (var n = 1; n <= frontMatterPages; n++)
            foreach (var t in WordTemplate.LeftoverToken().Matches(TermsCheck.PageText(pig.GetPage(n)).Item1).Select(m => m.Value).Distinct())
            {
                // Slicing drops the first and last characters, the braces, before the lookup; a
                // known token is always reported, an unknown one only when no request text holds
                // it.
                if (!TemplateTokens.Known.Contains(t[1..^1]) && labels.Any(s => s.Contains(t, StringComparison.Ordinal)))
                    continue;

                findings.Add(new CheckFinding(n, "templateToken", null, t));
            }
    }

    /// <summary>Every text the request puts into the output, with the surface it belongs to.</summary>
    private static IEnumerable<(string Surface, string? Text)> RequestTexts(AssemblyRequest request)
    {
        // Nodes come depth first, each section before its children; texts may be null and callers
        // drop those.
        foreach (var node in Nodes(request.Root))
        {
            yield return (node is AssemblySection ? "sectionTitle" : "title", node.Title);

            if (node is not AssemblyEntry entry)
                continue;

            yield return ("label", entry.Label);
            // With an index the date is formatted the way the index prints it; otherwise the raw
            // entry date is used.
            yield return ("date", request.FrontMatter?.Index is { } ix ? IndexDates.Format(entry.Date, ix.DateFormat) : entry.Date);
            yield return ("tab", entry.Tab);
            yield return ("legend", entry.Legend);
            yield return ("note", entry.Note?.Text);
            yield return ("mainPage", entry.MainPage);

            foreach (var id in entry.PageIds ?? [])
                yield return ("id", id);

            // When PageOf is set the {page} token is removed so only the fixed wording is
            // searched.
            yield return ("text", entry.Content switch
            {
                EntryContent.Placeholder p => p.PageOf is null ? p.Text : WithoutPageToken(p.Text),
                EntryContent.SlipSheet s => s.Text,
                EntryContent.StruckOut x => x.PageOf is null ? x.Text : WithoutPageToken(x.Text),
                _ => null,
            });
        }

        yield return ("watermark", request.Watermark?.Text);

        // Without front matter there are no cover texts or labels.
        if (request.FrontMatter is not { } frontMatter)
            yield break;

        if (frontMatter.Cover is { } cover)
        {
            foreach (var text in new[] { cover.Court, cover.CaseNumber, cover.CaseTitle, cover.Hearing, cover.BundleTitle, cover.PreparedBy })
                yield return ("cover", text);

            foreach (var party in cover.Parties)
            {
                yield return ("cover", party.Name);
                yield return ("cover", party.Role);
            }
        }

        var labels = frontMatter.Labels;
        // The fixed labels are followed by every column label.
        foreach (var label in new[] { labels.IndexHeading, labels.Between, labels.PartiesJoiner, labels.PreparedBy,
                                      labels.StruckOut, labels.Withdrawn, labels.CoverBookmark }.Concat(labels.Columns.Values))
            yield return ("labels", label);
    }

    #endregion


    /// <summary>
    /// Each node is followed by all its descendants, depth first.
    /// </summary>
    private static IEnumerable<BookmarkNode> Flatten(IEnumerable<BookmarkNode> nodes)
        => nodes.SelectMany(n => new[] { n }.Concat(Flatten(n.Children)));


    #region Every index row links to the first page of its entry and prints its title and pages.

    private static void CheckIndexLinks(
        List<CheckFinding> findings, QPdfDoc qpdf, PdfDocument pig,
        IReadOnlyDictionary<string, AssemblyEntry> byId, IReadOnlyList<EntryPlacement> entries,
        IReadOnlyList<IndexLink> links, int frontMatterPages, bool pagesColumn,
        IReadOnlyDictionary<string, TitleCell> titleCells,
        IReadOnlyDictionary<TitleCell, IReadOnlyList<string>> drawnTitles
    )
    {
        // Maps each page object's id to its 1-based number, so a link's /Dest page reference can
        // be turned into a page number.
        var linkTarget = new Dictionary<QPdfObjectId, int>();
        for (var p = 0; p < qpdf.PageCount; p++)
            linkTarget[qpdf.GetPage(p).GetHandle().GetId()] = p + 1;

        // Only entries placed on a page are expected to have an index link; ToDictionary throws on
        // a repeated EntryId.
        var landedOn = entries.Where(e => e.FirstPage is not null)
            .ToDictionary(e => e.EntryId, e => e.FirstPage!.Value);
        var pagesCell = entries.ToDictionary(e => e.EntryId, e => e.IndexLabel);

        var verified = new HashSet<string>();
        for (var n = 1; n <= frontMatterPages; n++)
        {
            // Only front-matter pages are scanned, and pages without annotations are skipped.
            if (qpdf.GetPage(n - 1).Annots is not { } annots) continue;
            var letters = pig.GetPage(n).Letters;

            foreach (var a in annots.Items.OfType<QPdfDict>())
            {
                if (!a.TryGetValue<QPdfName>("/Subtype", out var subtype) || subtype.Value != "/Link") continue;

                // /Rect is taken as present with four numbers, read in stored order.
                var rect = a.GetKey<QPdfArray>("/Rect");
                var at = new Extent(rect[0].ReadNumber(), rect[1].ReadNumber(), rect[2].ReadNumber(), rect[3].ReadNumber());

                // The annotation must match an expected link on this page to within 0.01 on all
                // four coordinates; otherwise it is reported as not an index row.
                var matched = links.FirstOrDefault(l => l.Page == n &&
                    Same(l.X0, at.X0) && Same(l.Y0, at.Y0) &&
                    Same(l.X1, at.X1) && Same(l.Y1, at.Y1));
                if (matched is null)
                {
                    findings.Add(new CheckFinding(n, "linkTarget", null, "not an index row"));
                    continue;
                }

                // The target is taken from the first element of a /Dest array that is a known
                // page; any other form of destination gives null and is reported as landing on
                // nothing.
                var dest = a.TryGetValue<QPdfArray>("/Dest", out var destArr) && destArr.Length > 0 && destArr[0] is QPdfDict pageDict &&
                           linkTarget.TryGetValue(pageDict.GetId(), out var t) ? (int?)t : null;
                // Letters whose box, shrunk by half a point on each side, overlaps the link
                // rectangle, joined without whitespace.
                var drawn = NoSpace(string.Concat(letters.Where(l => at.Intersects(Extent.Of(l.BoundingBox).Inflate(-0.5))).Select(l => l.Value)));

                // When the link lands on the entry's first page, the title and then the pages text
                // are checked, and an entry passing both is marked verified.
                if (landedOn.TryGetValue(matched.EntryId, out var lp) && lp == dest)
                {
                    // The title lines worked out for the entry's title cell are used when
                    // available, otherwise the whole normalised title.
                    if (!PrintsTitle(drawn, byId[matched.EntryId].Title, titleCells.GetValueOrDefault(matched.EntryId) is { } cell ? drawnTitles.GetValueOrDefault(cell) : null))
                        findings.Add(new CheckFinding(n, "linkTarget", null, $"{matched.EntryId} row doesn't print its title"));
                    else if (pagesColumn && pagesCell[matched.EntryId].Length > 0 && PagesText(letters, matched.PagesCell) != NoSpace(pagesCell[matched.EntryId]))
                        findings.Add(new CheckFinding(n, "linkTarget", null, $"{matched.EntryId} row doesn't print its pages"));
                    else
                        verified.Add(matched.EntryId);

                    continue;
                }

                findings.Add(new CheckFinding(n, "linkTarget", null,
                    $"{matched.EntryId} lands on {dest?.ToString(CultureInfo.InvariantCulture) ?? "nothing"}"));
            }
        }

        // Placed entries with no verified link are reported at page 0, including those whose link
        // failed the title or pages check.
        foreach (var id in landedOn.Keys.Where(id => !verified.Contains(id)))
            findings.Add(new CheckFinding(0, "linkTarget", null, $"{id} has no index link"));
    }


    /// <summary>
    /// Joins, without whitespace, letters whose centre lies within the cell, edges included; a cell
    /// without exactly four numbers gives null, which never equals the expected text.
    /// </summary>
    private static string? PagesText(IReadOnlyList<Letter> letters, double[]? cell)
        => cell is [var x0, var y0, var x1, var y1]
            ? NoSpace(string.Concat(letters.Where(l =>
            {
                var (cx, cy) = Centre(l);
                return cx >= x0 && cx <= x1 && cy >= y0 && cy <= y1;
            }).Select(l => l.Value)))
            : null;

    /// <summary>
    /// Each line must appear in the normalised drawn text after the end of the previous match:
    /// lines "Witness" and "statement" match in "Witnessstatementof" at 0 and then at 7. No lines
    /// means success.
    /// </summary>
    private static bool PrintsTitle(string drawn, string title, IReadOnlyList<string>? drawnLines)
    {
        var d = DrawnTitles.Normal(drawn);
        var at = 0;
        foreach (var line in drawnLines ?? [DrawnTitles.Normal(title)])
        {
            var i = d.IndexOf(line, at, StringComparison.Ordinal);
            if (i < 0) return false;
            at = i + line.Length;
        }

        return true;
    }

    #endregion


    /// <summary>
    /// Removes every {page} token.
    /// </summary>
    private static string WithoutPageToken(string text) => text.Replace("{page}", "", StringComparison.Ordinal);

    /// <summary>
    /// Coordinates count as equal within 0.01.
    /// </summary>
    private static bool Same(double a, double b) => Math.Abs(a - b) < 0.01;

    private static string NoSpace(string a) => string.Concat(a.Where(c => !char.IsWhiteSpace(c)));

    /// <summary>
    /// Every node in the tree, each section before its children.
    /// </summary>
    private static IEnumerable<AssemblyNode> Nodes(IEnumerable<AssemblyNode> nodes)
        => nodes.SelectMany(IEnumerable<AssemblyNode> (n) => n is AssemblySection s ? new[] { n }.Concat(Nodes(s.Children)) : [n]);

    private static IEnumerable<AssemblyEntry> Entries(IEnumerable<AssemblyNode> nodes)
        => Nodes(nodes).OfType<AssemblyEntry>();
}
