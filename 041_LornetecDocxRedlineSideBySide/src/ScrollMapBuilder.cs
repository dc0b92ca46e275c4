/*
 * Builds a scroll-alignment map between the two rendered PDFs. Build collects the ids of tokens
 * touched by any non-match side-by-side operation or any move part, keeps only those tokens, and
 * passes them to BuildScrollMap. BuildScrollMap pairs paragraph regions from groups that name a
 * paragraph on both sides as equal regions, and turns the kept tokens' regions into highlight
 * regions. It then reads page sizes from each side's PDF and asks ScrollingAlignment for the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ideal = Lornetec.ComparisonData.Converters.Ideal;
using IdealRegion = Lornetec.ComparisonData.Converters.Ideal.Region;
using PdfRectangle = Lornetec.PDF.Common.Primitives.Rectangle;

namespace Lornetec.Docx.RedlineSideBySide;

/// <summary>
/// Builds the scroll map between the two rendered PDFs: highlight regions of every
/// token involved in a change or move, plus equal regions for the paragraphs that
/// change groups record on both sides, passed to the PDF alignment API.
/// </summary>
internal static class ScrollMapBuilder
{
    internal static Lornetec.PDF.Compare.ScrollAlignment.ScrollMap Build(
        RedlineSideBySideProjection result,
        SideGeometry left,
        SideGeometry right,
        Ideal.ComparisonData data)
    {
        // Ids are taken from both sides of each operation or move part. OfType<string> drops null
        // ids on either side, and the hash set keeps a token listed by both an operation and a
        // move only once.
        var involvedIds = data.ComparisonOperations.SideBySide
            .Where(o => o.Kind != "match" && o.Kind != "inline-sub-match")
            .SelectMany(o => new[] { o.TokenId?.Original, o.TokenId?.Modified })
            .Concat(data.MoveOperationDetails.SideBySide
                .SelectMany(m => m.Parts)
                .SelectMany(p => new[] { p.TokenId.Original, p.TokenId.Modified }))
            .OfType<string>()
            .ToHashSet();

        // A fresh ComparisonData carries only the involved tokens, and BuildScrollMap reads
        // nothing but its DocumentTokens.
        var filtered = new Ideal.ComparisonData();
        filtered.DocumentTokens.Original.AddRange(
            data.DocumentTokens.Original.Where(t => involvedIds.Contains(t.Id)));
        filtered.DocumentTokens.Modified.AddRange(
            data.DocumentTokens.Modified.Where(t => involvedIds.Contains(t.Id)));
        return BuildScrollMap(result, left, right, filtered);
    }

    /// <summary>
    /// Distinct keeps each paragraph pair once when several groups share it. Pairs where either
    /// side has no band are dropped, so only paragraphs located in both PDFs become equal regions.
    /// </summary>
    private static Lornetec.PDF.Compare.ScrollAlignment.ScrollMap BuildScrollMap(
        RedlineSideBySideProjection result,
        SideGeometry left,
        SideGeometry right,
        Ideal.ComparisonData data)
    {
        // Only groups that record a containing paragraph on both sides get an anchor.
        var equalRegions = result.Groups.Values
            .Where(g => g.LeftParaId != null && g.RightParaId != null)
            .Select(g => (Left: g.LeftParaId, Right: g.RightParaId))
            .Distinct()
            .Select(pair => (
                left: ParagraphRegion(left, pair.Left),
                right: ParagraphRegion(right, pair.Right)))
            .Where(pair => pair.left != null && pair.right != null)
            .Select(pair => new Lornetec.PDF.Compare.ScrollAlignment.EqualRegion(
                pair.left!.Value.Page,
                pair.left.Value.Rectangle,
                pair.right!.Value.Page,
                pair.right.Value.Rectangle))
            .ToList();

        // Original tokens feed the left highlight list and modified tokens the right one, matching
        // the left and right PDFs whose page sizes are read here.
        return new Lornetec.PDF.Compare.ScrollAlignment.ScrollingAlignment(
            Sizes(left.CleanPdfPath),
            Sizes(right.CleanPdfPath),
            HighlightRegions(data.DocumentTokens.Original),
            HighlightRegions(data.DocumentTokens.Modified),
            equalRegions).GetScrollMap();
    }

    /// <summary>The paragraph's first region: its page plus its bounding rectangle.</summary>
    private static (int Page, PdfRectangle Rectangle)? ParagraphRegion(SideGeometry geometry, string paraId)
    {
        if (ViewRegions.Band(geometry, paraId) is not { } regions)
        {
            return null;
        }

        // Only the first region is used, so a paragraph spread over several regions anchors at
        // that first region's page.
        var region = regions[0];
        return (
            region.PageIndex,
            BoundingRectangle(region.Rectangles.Select(r => (r.Left, r.Top, r.Right, r.Bottom))));
    }

    /// <summary>
    /// Tokens with null Regions add nothing. Regions with no rectangles are skipped, since Min and
    /// Max in BoundingRectangle throw on an empty sequence.
    /// </summary>
    private static IEnumerable<Lornetec.PDF.Compare.ScrollAlignment.HighlightRegion> HighlightRegions(
        IEnumerable<Lornetec.ComparisonData.Converters.Ideal.DocumentToken> tokens) =>
        tokens
            .SelectMany(t => t.Regions ?? new List<IdealRegion>())
            .Where(r => r.Rectangles.Count > 0)
            .Select(r => new Lornetec.PDF.Compare.ScrollAlignment.HighlightRegion(
                r.PageIndex,
                BoundingRectangle(r.Rectangles.Select(x => (x.Left, x.Top, x.Right, x.Bottom)))));

    /// <summary>Normalized (max - min) bounding rectangle of boxes given as
    /// (left, top, right, bottom) edge tuples.</summary>
    private static PdfRectangle BoundingRectangle(
        IEnumerable<(double Left, double Top, double Right, double Bottom)> rectangles)
    {
        // The boxes are materialized once because they are enumerated four times below.
        var r = rectangles.ToArray();
        // Edges are taken as min and max so their order does not matter. For example, boxes (10,
        // 50, 30, 40) and (25, 20, 60, 35) give left 10, right 60, vertical min 20 and vertical
        // max 50.
        return PdfRectangle.FromEdges(
            r.Min(t => Math.Min(t.Left, t.Right)),
            r.Max(t => Math.Max(t.Left, t.Right)),
            r.Min(t => Math.Min(t.Top, t.Bottom)),
            r.Max(t => Math.Max(t.Top, t.Bottom)));
    }

    private static List<Lornetec.PDF.Common.Primitives.Size> Sizes(string path)
    {
        // The document is disposed once the sizes are read, and the sizes come back one per page
        // in page order.
        using var document = Lornetec.PDF.PDFium.PDFiumDocument.Load(path);
        return document.Pages.Select(page => page.PageSize).ToList();
    }
}
