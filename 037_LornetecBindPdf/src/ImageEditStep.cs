using Lornetec.Bind.Text;
using System.Runtime.InteropServices;
using Lornetec.PDF.Qpdf;
using Lornetec.PDF.Qpdf.Models;

namespace Lornetec.Bind.Pdf;

/// <summary>
/// Solid marks on images. An image matched by a whole-image mark is redacted whole; otherwise the
/// text rects and unseen regions that overlap it are marked. Hazards, Type3 glyphs that draw images
/// and annotation appearances that draw images under a rect refuse the page.
/// </summary>
public sealed class ImageEditStep : IPageEditStep
{
    public string Id => "images";

    public StepOutcome Apply(PageEditContext context, System.Threading.CancellationToken ct)
    {
        var redaction = context.Redaction;
        // Ranges alone can still yield unseen regions beneath, so they keep the step running.
        if (redaction.Rects.Count == 0 && redaction.WholeImages.Count == 0 && redaction.Ranges.Count == 0)
        {
            return new StepOutcome.Unchanged();
        }
        try
        {
            var landmarks = context.Edits.Map;
            var beneath = Unseen.Beneath(landmarks, redaction);
            var affected = redaction.Rects.Concat(beneath).ToList();
            if (affected.Count == 0 && redaction.WholeImages.Count == 0)
            {
                return new StepOutcome.Unchanged();
            }

            var lifted = RedactionRegions.WithoutBands(context, redaction.Rects).ToList();

            // Lifted rects refuse on any hazard they overlap. Unseen regions beneath refuse only
            // on hazards that are not content-free.
            var hazard = landmarks.Hazards.FirstOrDefault(h =>
                lifted.Any(r => r.Overlaps(h.Area)) || (!h.ContentFree && beneath.Any(r => r.Overlaps(h.Area))));
            if (hazard is not null)
            {
                return new StepOutcome.Refused(hazard.Reason, hazard.Reason + " under a rect");
            }

            if (Type3ImageUnderRect(context, landmarks, affected))
            {
                return new StepOutcome.Refused("type3Image", "Type3 glyph drawn with an image under a rect");
            }

            if (AnnotationImageUnderRect(context.Page, affected))
            {
                return new StepOutcome.Refused("annotationImage", "an annotation appearance draws an image under a rect");
            }

            // 0xFF000000 splits to R = (0xFF000000 >> 16) & 0xFF = 0, G = 0, B = 0, so the fill is
            // black. Ink ignores the top byte.
            var session = new ImageRedaction(context, Ink(0xFF000000), ct);
            var placedImages = new HashSet<ImageRef>();
            foreach (var image in landmarks.Images)
            {
                ct.ThrowIfCancellationRequested();
                var window = image.UnitToUser.UnitSquare();
                var whole = redaction.WholeImages.Where(w => Matches(context.Source, w, image, window)).ToList();
                // One mark may match several images. Recording it here only stops it from being
                // reported as unplaced.
                placedImages.UnionWith(whole);
                var quads = affected.Where(r => r.Overlaps(window)).ToList();
                if (whole.Count > 0 || quads.Count > 0)
                {
                    // A whole-image match wins. Passing null redacts the entire image, and the
                    // overlapping quads are ignored.
                    session.Redact(image, whole.Count > 0 ? null : quads);
                }
            }

            // A whole-image mark that matched no image on the page refuses.
            var unplaced = redaction.WholeImages.FirstOrDefault(w => !placedImages.Contains(w));
            if (unplaced is not null)
            {
                return new StepOutcome.Refused("wholeImageNotFound", unplaced.ObjectHash);
            }

            // If the checks pass but nothing was removed, the page is unchanged.
            if (session.Removed.Count == 0)
            {
                return new StepOutcome.Unchanged();
            }
            session.DropJbig2Globals();
            return new StepOutcome.Edited(new RewriteStats(0, session.Images, 0, 0), session.Removed);
        }
        catch (RefusedException refused)
        {
            // Refusals raised while redacting become a refused outcome. Cancellation is not caught
            // and propagates.
            return new StepOutcome.Refused(refused.Reason, refused.Detail);
        }
    }

    // Splits a packed RGB colour into unit channels.
    private static (double R, double G, double B) Ink(uint color) => (
        ((color >> 16) & 0xFF) / 255.0,
        ((color >> 8) & 0xFF) / 255.0,
        (color & 0xFF) / 255.0);

    /// <summary>True when a whole-image mark names this image: its placement matches the image's
    /// window or that window's bounds, and, where the mark carries a hash, the image's stream data
    /// hashes to it.</summary>
    internal static bool Matches(UglyToad.PdfPig.PdfDocument source, ImageRef mark, MappedImage image, Quad quad)
    {
        var win = new[] { quad.P0.X, quad.P1.X, quad.P2.X, quad.P3.X };
        var win_ = new[] { quad.P0.Y, quad.P1.Y, quad.P2.Y, quad.P3.Y };
        // These are axis-aligned bounds. For window x = {10, 20, 15, 5} and y = {0, 5, 10, 5}, the
        // bounds are at (5, 0), 15 wide and 10 high.
        var bounds = Quad.FromRect(win.Min(), win_.Min(), win.Max() - win.Min(), win_.Max() - win_.Min());
        // Every corner of the mark's placement must lie near some window corner. Checking the
        // bounds as well lets an upright mark match a rotated or skewed placement.
        if (!Contains(mark.Placement, quad) && !Contains(mark.Placement, bounds)) return false;
        if (string.IsNullOrEmpty(mark.ObjectHash)) return true; // unknown source image: geometry only
        // A hashed mark never matches an image without an XObject id, or one whose object is not a
        // stream.
        if (image.XObject is { } id && source.Structure.GetObject(id).Data is UglyToad.PdfPig.Tokens.StreamToken token)
        {
            return ImageHashes.Of(token.Data.Span) == mark.ObjectHash;
        }
        return false;
    }

    // Every placed corner has a marked corner within half a point.
    private static bool Contains(Quad placed, Quad mark)
    {
        var corners = new[] { placed.P0, placed.P1, placed.P2, placed.P3 };
        var marked = new[] { mark.P0, mark.P1, mark.P2, mark.P3 };
        // Corners need not pair one-to-one; several placed corners may match the same marked
        // corner.
        return corners.All(p => marked.Any(q => Near(p, q)));
    }

    /// <summary>
    /// The test is inclusive on each axis. For example, (10, 10) is near (10.5, 9.5).
    /// </summary>
    internal static bool Near(PdfPoint p, PdfPoint q) => Math.Abs(p.X - q.X) <= 0.5f && Math.Abs(p.Y - q.Y) <= 0.5f;

    /// <summary>Some Type3 font whose CharProcs draw an image is reachable from the page's content
    /// frames, and a letter in such a font lies under a redact rect. A letter whose font has no
    /// indirect reference counts when any such font is direct.</summary>
    private static bool Type3ImageUnderRect(PageEditContext context, LetterMap landmarks, IReadOnlyList<Quad> affected)
    {
        // Form frames read the form stream's /Resources, and other frames read the page's. Frames
        // without a resource dictionary contribute no fonts.
        var fonts = landmarks.Frames().Select(f => f.Form is { } form
            ? (context.Doc.GetObject((int)form.ObjectNumber, form.Generation) as QPdfStream)?.GetDict().GetValueOrDefault<QPdfDict>("/Resources")
            : context.Page.Resources).OfType<QPdfDict>().SelectMany(Type3Fonts).ToList();
        if (fonts.Count == 0)
        {
            return false;
        }
        // Fonts are matched by object number only, not by generation.
        var imagedRefs = fonts.Where(static f => f.IsIndirect())
            .Select(static f => f.GetId().Id).ToHashSet();
        var anyDirect = fonts.Any(static f => !f.IsIndirect());
        // All letters on the page are checked. A letter whose indirect font is outside this set
        // never counts.
        var textUnderRect = context.Source.GetPage(context.Redaction.Page).Letters.Any(l =>
            (l.FontDetails.FontDictionaryReference is { } r ? imagedRefs.Contains((int)r.ObjectNumber) : anyDirect)
            && affected.Any(q => q.Overlaps(QuadOf(l.BoundingBox))));
        return textUnderRect;
    }

    private static Quad QuadOf(UglyToad.PdfPig.Core.PdfRectangle r) => new(
        new PdfPoint((float)r.BottomLeft.X, (float)r.BottomLeft.Y), new PdfPoint((float)r.BottomRight.X, (float)r.BottomRight.Y),
        new PdfPoint((float)r.TopRight.X, (float)r.TopRight.Y), new PdfPoint((float)r.TopLeft.X, (float)r.TopLeft.Y));

    /// <summary>The Type3 fonts of a resource dictionary that have a CharProc drawing an image.</summary>
    private static IEnumerable<QPdfDict> Type3Fonts(QPdfDict resources)
    {
        var fonts = resources.GetValueOrDefault<QPdfDict>("/Font");
        if (fonts is null)
        {
            yield break;
        }
        foreach (var key in fonts.GetKeys())
        {
            if (fonts.GetKey(key) is not QPdfDict font || font.GetValueOrDefault<QPdfName>("/Subtype")?.Value != "/Type3")
            {
                continue;
            }
            var procs = font.GetValueOrDefault<QPdfDict>("/CharProcs");
            if (procs is null || !procs.GetKeys().Any(g => procs.GetKey(g) is QPdfStream proc && DrawsImage(proc)))
            {
                continue;
            }
            yield return font;
        }
    }

    // Unparsed content counts as drawing an image.
    private static bool DrawsImage(QPdfStream stream)
    {
        var symbols = OperatorSpans.Symbols(stream.GetData());
        if (symbols is null)
        {
            return true;
        }
        // Any Do counts, whatever kind of XObject it names.
        return symbols.Any(static s => s == "BI" || s == "Do");
    }

    /// <summary>Any annotation with an appearance stream that draws an image and whose /Rect overlaps
    /// a redact rect.</summary>
    private static bool AnnotationImageUnderRect(Lornetec.PDF.Qpdf.Models.QPdfPage page, IReadOnlyList<Quad> affected)
    {
        foreach (var annot in (page.Annots is { } a ? a.Items.OfType<QPdfDict>() : null) ?? [])
        {
            // Annotations that lack a four-entry /Rect or an /AP dictionary are skipped.
            if (annot.GetValueOrDefault<QPdfArray>("/Rect") is not { Length: 4 } rect || annot.GetValueOrDefault<QPdfDict>("/AP") is not { } ap)
            {
                continue;
            }
            var r = QPdfRect.FromArray(rect);
            var rectQuad = Quad.FromRect((float)r.Llx, (float)r.Lly, (float)r.Width, (float)r.Height);
            if (!affected.Any(q => q.Overlaps(rectQuad)))
            {
                continue;
            }
            foreach (var key in ap.GetKeys())
            {
                // /AP entries are a stream or a dictionary of streams.
                var streams = ap.GetKey(key) switch
                {
                    QPdfStream direct => new List<QPdfStream> { direct },
                    QPdfDict each => each.GetKeys().Select(each.GetKey).OfType<QPdfStream>().ToList(),
                    _ => new List<QPdfStream>(),
                };
                if (streams.Any(s => HasOpImage(s, 0)))
                {
                    return true;
                }
            }
        }
        return false;
    }

    private static bool HasOpImage(QPdfStream stream, int depth)
    {
        // Too deep, unparsed, or drawing an inline image: counts as an image.
        if (depth > 8 || OperatorSpans.Symbols(stream.GetData()) is not { } symbols || symbols.Contains("BI"))
        {
            return true;
        }
        if (stream.GetDict().GetValueOrDefault<QPdfDict>("/Resources")?.GetValueOrDefault<QPdfDict>("/XObject") is not { } resources)
        {
            return false;
        }
        // Only the stream's own /XObject resources are followed. When they are absent, Do
        // operators find nothing.
        return resources.GetKeys().Select(resources.GetKey).OfType<QPdfStream>().Any(x => x.GetDict().GetValueOrDefault<QPdfName>("/Subtype")?.Value switch
        {
            "/Image" => true,
            "/Form" => HasOpImage(x, depth + 1), // self-reference recursion is bounded by depth
            _ => false,
        });
    }
}
