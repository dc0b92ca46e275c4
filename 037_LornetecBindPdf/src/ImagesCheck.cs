using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Lornetec.Bind.Pdf.Verify;
using Lornetec.Bind.Text;
using Lornetec.PDF.Qpdf;
using UglyToad.PdfPig;
using PlacedImage = Lornetec.Bind.Pdf.Verify.PlacedImage;

namespace Lornetec.Bind.Pdf;

/// <summary>
/// Phase <c>images</c> — an image under a rect is gone, or it's painted over.
/// <para>
/// A whole-image mark's image must not be drawn in the output at all, under any of its placements. Any other
/// image draw that overlaps a region the plan blacked out must not be the original's picture left where it was,
/// and every sample whose cell falls in one of those regions must hold the fill's colour — exactly, or within
/// JPEG quantisation for a DCT image. An <c>ImageMask</c>'s cells must hold its unpainted value instead.
/// </para>
/// </summary>
public sealed class ImagesCheck : IVerificationCheck
{
    public string Id => "images";

    // Entirely in the PDF layer.
    public bool NeedsPdfium => false;

    public CheckResult Run(VerifyContext context, PageRange pages, CancellationToken ct)
    {
        var findings = new List<CheckFinding>();
        using var original = PdfDocument.Open(context.Original.Path);
        using var output = PdfDocument.Open(context.Output.Path);
        using var specific = PageImages.OpenLenient(context.Original.Path);
        using var independent = PageImages.OpenLenient(context.Output.Path);
        // A whole-document view of the original, loaded only when the plan cleans outside the crop box.
        using var unbound = context.Plan.Cleaning.OutsideCropBox
            ? QPdfDoc.Load(new MemoryStream(StoredFile.ReadAllBytes(context.Original.Path))) : null;

        foreach (var index in pages.Pages())
        {
            ct.ThrowIfCancellationRequested();

            VerifyGeometry.PerPage(findings, index, delegate
            {
                // The regions the plan removed, and its cleaning bands shrunk by a hair.
                var quads = new List<Quad>();
                quads.AddRange(VerifyGeometry.RemovedOn(context, index));
                // The hair-width shrink keeps an image that only meets a band at its edge from
                // being taken as under it.
                quads.AddRange(VerifyGeometry.CleaningBands(context, unbound, original, index).Select(
                    (Quad b) => VerifyGeometry.Deflate(b, 0.001f)));
                // With no removed region and no band, the page is skipped, whole-image marks
                // included.
                if (quads.Count == 0)
                {
                    return;
                }

                // A read that can't reach every image on the page counts as no read at all.
                (string Layer, Func<PdfDocument, List<PlacedImage>?> Read, PdfDocument Document, PdfDocument Rendered)[] layers =
                [
                    ("content map", (PdfDocument d) =>
                    {
                        var images = PageImages.Read(d, index, out var complete);
                        // Null marks an incomplete read so that callers can tell it apart from a
                        // page with no images.
                        return complete ? images : null;
                    }, original, output),
                    ("PdfPig", (PdfDocument d) =>
                    {
                        var images = PageImages.ReadIndependently(d, index, out var complete);
                        return complete ? images : null;
                    }, specific, independent),
                ];

                var decoded = new List<Quad>();
                var wholeImages = context.Plan.Pages.Where((PageRedaction p) => p.Page == index)
                    .SelectMany((PageRedaction p) => p.WholeImages)
                    .Select((ImageRef i) => i.ObjectHash).ToHashSet(StringComparer.Ordinal);

                foreach (var (layer, read, document, rendered) in layers)
                {
                    var readings = read(rendered);
                    if (readings is null)
                    {
                        findings.Add(new(index, "unreadable", null, $"{layer}: the output's images can't all be read"));
                        continue;
                    }
                    // Hashes of the decoded pictures of the original's whole-image marks, so a
                    // copy re-encoded with different bytes still counts as the marked image. Null
                    // when the page has no such marks; an unreadable original leaves it empty.
                    var trusted = wholeImages.Count == 0 ? null : (read(document) ?? []).Where(o =>
                        wholeImages.Contains(ImageHashes.Of(o.Bytes))).Select(o => ImageHashes.Of(o.Picture)).ToHashSet(StringComparer.Ordinal);

                    foreach (var picture in readings.Where(o => wholeImages.Contains(ImageHashes.Of(o.Bytes)) || (trusted?.Contains(ImageHashes.Of(o.Picture)) is true)))
                    {
                        // Both layers can report the same placement. Keeping its quad in decoded
                        // reports it once and lets later draw checks skip it.
                        if (!decoded.Any(q => SameQuad(q, picture.Quad)))
                        {
                            decoded.Add(picture.Quad);
                            findings.Add(new(index, "image", picture.Quad,
                                $"a whole-image mark's image is still drawn ({layer})"));
                        }
                    }

                    // Compared where the plan's redaction actually falls: every draw of an image whose
                    // bounds overlap one of the rects the plan blacked out.
                    var draws = readings.Where(o => quads.Any(q => q.Overlaps(o.Quad))).ToList();
                    if (draws.Count == 0)
                    {
                        continue;
                    }

                    // If the original can't be read fully but the page has a raster DPI, an empty
                    // list stands in. Every draw then counts as new and must carry the fill.
                    var prior = read(document)
                        ?? (VerifyGeometry.RasterDpi(context, index).HasValue ? new List<PlacedImage>() : null);
                    if (prior is null)
                    {
                        findings.Add(new(index, "unreadable", null,
                            $"{layer}: the original's images can't all be read, so an image under a rect can't be told new"));
                        continue;
                    }

                    foreach (var after in draws)
                    {
                        if (decoded.Any(r => SameQuad(r, after.Quad)))
                        {
                            continue;
                        }
                        // The original's picture at the same place is the image left as it was; anything else
                        // must carry the fill in every cell a rect covers. The fill is black.
                        var finding = prior.Any(o => SameQuad(o.Quad, after.Quad) && o.Picture.AsSpan().SequenceEqual(after.Picture))
                            ? $"untouched under a rect ({layer})"
                            : after.UnitToUser is { } unitToUser ? PaintMismatch(after, unitToUser, quads, 0u, ct) : null;
                        // A draw with no unit-to-user transform gets no paint check and so no
                        // finding.
                        if (finding is not null)
                        {
                            decoded.Add(after.Quad);
                            findings.Add(new(index, "image", after.Quad, finding));
                        }
                    }
                }
            });
        }

        // This check raises no entries of the second kind.
        return new(Id, findings, Array.Empty<CheckFinding>());
    }

    /// <summary>The first sample in a cell under one of <paramref name="regions"/> that isn't the colour
    /// <paramref name="fill"/> names, or null when every one of them is.</summary>
    private static string? PaintMismatch(PlacedImage image, Affine unitToUser, List<Quad> regions, uint fill, CancellationToken ct)
    {
        var samples = ImageCodec.Decode(image.Dict, image.Bytes);
        if (samples is null)
        {
            // An image that can't be decoded is reported rather than passed.
            return "an image under a rect can't be decoded to check its paint";
        }

        var isMask = ImageCodec.IsImageMask(image.Dict);
        // Splits 0xRRGGBB into components in 0..1. The black fill 0u gives (0, 0, 0), and 0xFF8000
        // gives (1, 0.502, 0).
        var rgb = ((fill >> 16 & 255u) / 255d, (fill >> 8 & 255u) / 255d, (fill & 255u) / 255d);
        // A mask compares its samples with one unpainted value; other images get one expected
        // value per component.
        var expected = isMask ? new[] { ImageCodec.UnpaintedMaskValue(image.Dict) } : ImageCodec.FillValues(image.Dict, samples, rgb);
        var cells = ImageEncoder.Cells(samples.Width, samples.Height, unitToUser, regions, ct);
        // A JPEG's quantisation moves a flat fill by a few levels; anything else must hold it exactly.
        var tolerance = PageImages.IsDct(image.Dict) ? Math.Max(1, 8 * ((1 << samples.Bpc) - 1) / 255) : 0;
        for (var y = 0; y < samples.Height; y++)
        {
            for (var x = 0; x < samples.Width; x++)
            {
                // Cells is row-major, one flag per sample, width × height long.
                if (!cells[y * samples.Width + x])
                {
                    continue;
                }
                for (var c = 0; c < samples.Comps; c++)
                {
                    if (Math.Abs(samples.Get(x, y, c) - expected[c]) > tolerance)
                    {
                        return $"source sample ({x}, {y}) under a rect isn't the fill";
                    }
                }
            }
        }
        return null;
    }

    private static bool SameQuad(Quad a, Quad b) =>
        NearPoint(a.P0, b.P0) && NearPoint(a.P1, b.P1) && NearPoint(a.P2, b.P2) && NearPoint(a.P3, b.P3);

    /// <summary>
    /// Each coordinate may differ by up to half a unit on its own.
    /// </summary>
    internal static bool NearPoint(PdfPoint p, PdfPoint q) =>
        Math.Abs(p.X - q.X) <= 0.5f && Math.Abs(p.Y - q.Y) <= 0.5f;
}
