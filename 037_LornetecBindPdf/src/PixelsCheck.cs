using Lornetec.Bind.Pdf.Verify;
using Lornetec.Bind.Text;
using Lornetec.PDF.Qpdf;
using UglyToad.PdfPig;
using PdfPoint = Lornetec.Bind.Text.PdfPoint;

namespace Lornetec.Bind.Pdf;

/// <summary>
/// <c>pixels</c> — the rendered output against the rendered original, outside what the plan removed.
///
/// PDFium renders both pages at <see cref="Dpi"/>; a pixel outside the removed areas and cleaning
/// bands (grown by <see cref="Margin"/> for anti-aliasing) that differs by more than
/// <see cref="Tolerance"/> in any channel means the rewrite changed what the page shows where
/// nothing was to go. Images whose samples the sample comparison judged are blanked in both copies
/// first, so only that comparison speaks for them. Whole and rasterised pages are left to the other
/// checks.
/// </summary>
public sealed class PixelsCheck : IVerificationCheck
{
    /// <summary>One pixel a point.</summary>
    public const int Dpi = 72;

    /// <summary>How far a removed area is grown, in points, for the edge its fill blends into.</summary>
    public const float Margin = 2f;

    /// <summary>The largest channel difference taken as rendering noise.</summary>
    public const int Tolerance = 8;

    public string Id => "pixels";

    public bool NeedsPdfium => true;

    public CheckResult Run(VerifyContext context, PageRange pages, CancellationToken ct)
    {
        var findings = new List<CheckFinding>();
        byte[] original, output;
        SampledImages? sampled;
        using (var pig = PageImages.OpenLenient(context.Original.Path))
        using (var pigOut = PageImages.OpenLenient(context.Output.Path))
        using (var qpdf = QPdfDoc.Load(new MemoryStream(StoredFile.ReadAllBytes(context.Original.Path))))
        {
            sampled = SampledImages.For(context, pages, pig, pigOut, qpdf, ct);
            original = sampled?.OriginalPdf ?? StoredFile.ReadAllBytes(context.Original.Path);
            output = sampled?.OutputPdf ?? StoredFile.ReadAllBytes(context.Output.Path);
            if (sampled is not null) findings.AddRange(sampled.Findings);

            using var before = PdfiumFile.Open(original, Path.GetFileName(context.Original.Path));
            using var after = PdfiumFile.Open(output, Path.GetFileName(context.Output.Path));
            foreach (int page in pages.Pages())
            {
                ct.ThrowIfCancellationRequested();
                if (VerifyGeometry.Whole(context, page) || VerifyGeometry.RasterDpi(context, page) is not null)
                    continue;
                VerifyGeometry.PerPage(findings, page, () =>
                {
                    var spared = VerifyGeometry.RemovedOn(context, page)
                        .Concat(VerifyGeometry.CleaningBands(context, qpdf, pig, page))
                        .Select(q => VerifyGeometry.Deflate(q, -Margin)).ToList();
                    if (Compare(before, after, page, spared) is { } finding)
                        findings.Add(finding);
                });
            }
        }
        return new CheckResult(Id, findings, []);
    }

    /// <summary>One finding for the page when any pixel outside <paramref name="spared"/> changed:
    /// where the changes lie and how many pixels they are.</summary>
    private static CheckFinding? Compare(PdfiumFile before, PdfiumFile after, int page, List<Quad> spared)
    {
        using var was = before.Page(page);
        using var now = after.Page(page);
        Raster a = was.Render(Dpi / 72.0);
        Raster b = now.Render(Dpi / 72.0);
        if (a.Width != b.Width || a.Height != b.Height)
            return new CheckFinding(page, "pixels", null,
                $"the output page renders {b.Width}x{b.Height}, the original {a.Width}x{a.Height}");

        // The spared areas in device pixels, each with its pixel bounds for a quick reject.
        var areas = spared.Select(q =>
        {
            var corners = a.ToDevice(q).Select(p => new PdfPoint(p.X, p.Y)).ToArray();
            var device = new Quad(corners[0], corners[1], corners[2], corners[3]);
            return (Quad: device, Bounds: GlyphHitTest.Bounds(device));
        }).ToList();

        int changed = 0, x0 = int.MaxValue, y0 = int.MaxValue, x1 = -1, y1 = -1;
        for (int y = 0; y < a.Height; y++)
        {
            for (int x = 0; x < a.Width; x++)
            {
                int i = (y * a.Width + x) * 4;
                if (Math.Abs(a.Bgra[i] - b.Bgra[i]) <= Tolerance && Math.Abs(a.Bgra[i + 1] - b.Bgra[i + 1]) <= Tolerance
                    && Math.Abs(a.Bgra[i + 2] - b.Bgra[i + 2]) <= Tolerance)
                    continue;
                var centre = new PdfPoint(x + 0.5f, y + 0.5f);
                if (areas.Any(s => centre.X >= s.Bounds.MinX && centre.X <= s.Bounds.MaxX
                    && centre.Y >= s.Bounds.MinY && centre.Y <= s.Bounds.MaxY && GlyphHitTest.Contains(s.Quad, centre)))
                    continue;
                changed++;
                (x0, y0, x1, y1) = (Math.Min(x0, x), Math.Min(y0, y), Math.Max(x1, x), Math.Max(y1, y));
            }
        }
        if (changed == 0)
            return null;

        // The changed pixels' bounds back in user space.
        var (ux0, uy0) = was.ToUser(a, x0, y1 + 1);
        var (ux1, uy1) = was.ToUser(a, x1 + 1, y0);
        var where = Quad.FromRect((float)Math.Min(ux0, ux1), (float)Math.Min(uy0, uy1),
            (float)Math.Abs(ux1 - ux0), (float)Math.Abs(uy1 - uy0));
        return new CheckFinding(page, "pixels", where, $"{changed} pixels changed outside the removed areas");
    }
}
