/*
 * Builds the per-page redaction list for a document. Plan entries are checked and merged per page,
 * then each page is scanned. A page gains four masking bands when its content or annotations reach
 * past the visible box, and gets an entry when switched-off optional content is reachable from it.
 * Expand drives the loop, and the other methods each answer one question about a single page,
 * using QPDF for geometry and PdfPig for the drawn letters, paths and images.
 */
using Lornetec.Bind.Text;
using Lornetec.PDF.Qpdf;
using Lornetec.PDF.Qpdf.Models;
using Lornetec.Utilities.NetStandard.Geometry;
using UglyToad.PdfPig;

namespace Lornetec.Bind.Pdf;

internal static class CleaningPages
{
    public static IReadOnlyList<PageRedaction> Expand(
        QPdfDoc             doc,
        PdfDocument         source,
        RedactionPlan       plan,
        CancellationToken   ct)
    {
        PageRedaction? bad = plan.Pages.FirstOrDefault(p => p.Page < 1 || p.Page > doc.PageCount);
        if (bad is not null)
            throw new ArgumentOutOfRangeException(
                nameof(plan),
                $"plan page {bad.Page} is outside 1..{doc.PageCount}");

        // Several plan entries for one page fold left to right through Merge, so each page number
        // has a single entry.
        Dictionary<int, PageRedaction> pages = plan.Pages
            .GroupBy(p => p.Page)
            .ToDictionary(g => g.Key, g => g.Aggregate(Merge));

        OptionalContent? oc = plan.Cleaning.OffLayers ? new OptionalContent(doc) : null;

        List<PageRedaction> expanded = [];
        for (int n = 1; n <= doc.PageCount; n++)
        {
            ct.ThrowIfCancellationRequested();
            QPdfPage page = doc.GetPage(n - 1);

            List<Quad> bands = plan.Cleaning.OutsideCropBox && DrawsOutside(page, source, n)
                ? Bands(page)
                : [];
            pages.TryGetValue(n, out PageRedaction? planned);

            bool offByOcmd = oc is { Any: true } && HasOcmdOff(page, oc);
            // Pages with no plan entry, no bands and no reachable off layer are left out of the
            // result.
            if (planned is null && bands.Count == 0 && !offByOcmd)
                continue;

            // A page reached only through off optional content gets an empty, non-whole-page
            // entry.
            planned ??= new PageRedaction(n, [], [], false);
            expanded.Add(bands.Count == 0
                ? planned
                : planned with { Rects = [.. planned.Rects, .. bands] });
        }
        return expanded;
    }

    /// <summary>
    /// RasterDpi keeps the larger value, or null when neither is positive. For example, 150 and
    /// null give 150, and null and null give null.
    /// </summary>
    private static PageRedaction Merge(PageRedaction a, PageRedaction b) => a with
    {
        Rects        = [.. a.Rects,        .. b.Rects],
        WholeImages  = [.. a.WholeImages,  .. b.WholeImages],
        WholePage    = a.WholePage || b.WholePage,
        Ranges       = [.. a.Ranges,       .. b.Ranges],
        Coverage     = [.. a.Coverage,     .. b.Coverage],
        RasterDpi    = Math.Max(a.RasterDpi ?? 0, b.RasterDpi ?? 0) is > 0 and var d ? d : null
    };

    /// <summary>
    /// Four non-overlapping quads cover everything outside the box, up to 100,000 units away. The
    /// left and right bands span the full extended height, while the bottom and top bands fill only
    /// from x0 to x1. For a 0,0,612,792 box, the left band spans x from -100000 to 0 and y from
    /// -100000 to 100792.
    /// </summary>
    public static List<Quad> Bands(QPdfPage page)
    {
        Rect<double> box = page.VisibleBox;
        float x0 = (float)box.MinX, y0 = (float)box.MinY;
        float x1 = (float)box.MaxX, y1 = (float)box.MaxY;
        const float m = 100_000f;
        float left = x0 - m, right = x1 + m, bottom = y0 - m, top = y1 + m;

        return
        [
            new Quad(new(left,  bottom), new(x0,    bottom), new(x0,    top   ), new(left,  top)),
            new Quad(new(x1,    bottom), new(right, bottom), new(right, top   ), new(x1,    top)),
            new Quad(new(x0,    bottom), new(x1,    bottom), new(x1,    y0    ), new(x0,    y0)),
            new Quad(new(x0,    y1    ), new(x1,    y1    ), new(x1,    top   ), new(x0,    top))
        ];
    }

    public static bool DrawsOutside(QPdfPage page, PdfDocument source,  int n)
    {
        Rect<double> box = page.VisibleBox;
        // Half a unit of slack stops content lying on the edge from counting as outside.
        Box crop = new Box(box.MinX - 0.5, box.MinY - 0.5, box.MaxX + 0.5, box.MaxY + 0.5);

        // Annotation rectangles are normalised because their corners may come in either order.
        if ((page.Annots?.Items.OfType<QPdfDict>() ?? []).Any(d => Annotations.RectOf(d) is { } r
            && Exceeds(new Box(
                Math.Min(r.Llx, r.Urx), Math.Min(r.Lly, r.Ury),
                Math.Max(r.Llx, r.Urx), Math.Max(r.Lly, r.Ury)), crop)))
            return true;

        try
        {
            UglyToad.PdfPig.Content.Page pp = source.GetPage(n);
            // PdfPig bounds are mapped into the same user space as the QPDF box before comparing.
            Affine t = PigSpace.ToUser(pp);
            return pp.Letters.Select(l => l.BoundingBox)
                .Concat(pp.Paths.Select(p => p.GetBoundingRectangle()).OfType<UglyToad.PdfPig.Core.PdfRectangle>())
                .Concat(pp.GetImages().Select(i => i.BoundingBox))
                .Any(b => Exceeds(Box.Of(PigSpace.Corners(b, t)), crop));
        }
        catch (Exception ex) when (ex is InvalidOperationException or ArgumentException
            or NotSupportedException or UglyToad.PdfPig.Core.PdfDocumentFormatException)
        {
            // An unreadable page counts as drawing outside, so it gets bands.
            return true;
        }
    }

    private static bool Exceeds(Box b, Box crop) =>
        b.X0 < crop.X0 || b.Y0 < crop.Y0 || b.X1 > crop.X1 || b.Y1 > crop.Y1;

    /// <summary>
    /// Checks the page resources, inherited from a parent if absent, then every annotation
    /// appearance stream.
    /// </summary>
    private static bool HasOcmdOff(QPdfPage page, OptionalContent oc) =>
        oc.ReachesOff(page.GetHandle().GetInheritedOrDefault<QPdfDict>("/Resources"), null)
        || (page.Annots?.Items.OfType<QPdfDict>() ?? [])
            .SelectMany(OptionalContent.Appearances).Any(ap => oc.FormReachesOff(ap, null));
}
