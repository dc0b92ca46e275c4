using Lornetec.Bind.Text;
using Lornetec.PDF.Qpdf.Models;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using Lornetec.PDF.Qpdf;
using Lornetec.Bind.Pdf;

namespace Lornetec.Bind.Pdf;

/// <summary>What an image edit sees of an image it may change.</summary>
public sealed record PageEditContext(
    QPdfDoc Doc, QPdfPage Page, PdfDocument Source,
    PageRedaction Redaction, RedactionPlan Plan)
{
    /// <summary>
    /// Created once per context, so Areas and Beneath share one map.
    /// </summary>
    internal PageEdits Edits { get; } = new PageEdits(Doc, Page, Source, Redaction.Page);

    internal IReadOnlyList<Quad> Areas() => AreasOf(Source, Redaction, () => Edits.Map);

    /// <summary>
    /// <see cref="Areas()"/> together with what lies beneath the redaction's
    /// text ranges (<see cref="Unseen.Beneath(LetterMap, PageRedaction)"/>).
    /// </summary>
    internal IReadOnlyList<Quad> Beneath() => BeneathOf(Source, Redaction, () => Edits.Map);

    /// <summary>
    /// <see cref="Beneath()"/> for any document: the redaction's areas, followed
    /// by what lies beneath its text ranges when it has any
    /// (<see cref="Unseen.Beneath(LetterMap, PageRedaction)"/>).
    /// </summary>
    internal static IReadOnlyList<Quad> BeneathOf(
        PdfDocument source, PageRedaction redaction, Func<LetterMap> map)
    {
        var areas = AreasOf(source, redaction, map);
        // With no text ranges, this step never requests the map.
        return redaction.Ranges.Count == 0
            ? areas
            : [.. areas, .. Unseen.Beneath(map(), redaction)];
    }

    /// <summary>
    /// The redaction's rectangles and, for each whole image it selects, the
    /// unit squares of the mapped images matching it, or its placement when
    /// none does.
    /// </summary>
    internal static IReadOnlyList<Quad> AreasOf(
        PdfDocument source, PageRedaction redaction, Func<LetterMap> map)
    {
        // Without whole images the map is never built.
        if (redaction.WholeImages.Count == 0)
            return redaction.Rects;
        // When the map cannot be built, each whole image falls back to its
        // placement.
        IReadOnlyList<(MappedImage Image, Quad Unit)> opened;
        try
        {
            // Unit squares are computed once per mapped image, not once per comparison.
            opened = [.. map().Images.Select(i => (i, i.UnitToUser.UnitSquare()))];
        }
        catch (RefusedException)
        {
            opened = Array.Empty<(MappedImage, Quad)>();
        }
        // Rects come first. Each whole image then adds every matching unit square, or its
        // placement when none matches, as also happens when the map was refused.
        return
        [
            .. redaction.Rects,
            .. redaction.WholeImages.SelectMany(w => opened
                .Where(i => ImageEditStep.Matches(source, w, i.Image, i.Unit))
                .Select(i => i.Unit)
                .DefaultIfEmpty(w.Placement))
        ];
    }
}
