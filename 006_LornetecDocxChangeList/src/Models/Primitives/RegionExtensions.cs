/*
 * Merges region geometry by page. AggregateRegions pools token or region rectangles per page
 * index, BoundingRegion reduces each page to one enclosing rectangle, and AsFullRegion builds full
 * Regions with outlines. CreateDummyTrailingRegion adds a narrow rectangle just past a region's
 * last one.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.ChangeList.Models.Operations;
using Lornetec.Docx.ChangeList.Models.Primitives;
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Extensions;
using JetBrains.Annotations;
using Rectangle = Lornetec.Docx.ChangeList.Models.Primitives.Rectangle;
using PdfRectangle = Lornetec.PDF.Common.Primitives.Rectangle;

namespace Lornetec.Docx.ChangeList.Models.Primitives;

internal static class RegionExtensions
{
    public static bool HasValue([CanBeNull] this ImmutableList<SimpleRegion> regions)
    {
        // False for null, for an empty list, or when no region has rectangles.
        return regions?.Any(r => r.Rectangles.Any()) ?? false;
    }
    
    /// <summary>
    /// Transforms tokens into a list of regions, aggregating the area of the regions by page.
    /// </summary>
    public static ImmutableList<SimpleRegion>? AggregateRegions([NotNull] this IEnumerable<Token> tokens)
    {
        // Tokens without a region are skipped; each token may contribute several regions.
        return tokens.Where(t => t.Region is not null)
            .SelectMany(t => t.Region!)
            .AggregateRegions();
    }

    [PublicAPI]
    public static ImmutableList<SimpleRegion>? AggregateRegions(
        [NotNull] this IEnumerable<SimpleRegion> regions)
    {
        // Pages keep first-seen order; regions on pages 2, 0, 2 give page 2 with both rectangle
        // sets, then page 0.
        return regions.GroupBy(r => r.PageIndex).Select(
                g => new SimpleRegion(g.Key,
                    g.SelectMany(r => r.Rectangles).AsImmutableList()))
            .AsImmutableList();
    }

    [PublicAPI]
    public static ImmutableList<SimpleRegion> BoundingRegion(
        [NotNull] this IEnumerable<SimpleRegion> regions)
    {
        return regions.GroupBy(r => r.PageIndex).Select(
                g => new SimpleRegion(g.Key,
                    new[]
                    {
                        g.SelectMany(s => s.Rectangles)
                            .BoundingRectangle()
                    }.AsImmutableList()))
            .AsImmutableList();
    }

    private static Rectangle BoundingRectangle(this IEnumerable<Rectangle> rectangles)
    {
        return Rectangle.FromPdfPrimitive(
            PdfRectangle.BoundingRectangle(rectangles.Select(r => r.ToPdfPrimitive())));
    }

    /// <summary>
    /// Null stays null; otherwise each page's rectangles go to Region.From, which compresses them
    /// and finds outlines.
    /// </summary>
    public static ImmutableList<Region>? AsFullRegion(this ImmutableList<SimpleRegion>? regions)
        => regions?.GroupBy(r => r.PageIndex)
            .Select(s => Region.From(s.Key, s.SelectMany(s => s.Rectangles)))
            .AsImmutableList();

    public static ImmutableList<SimpleRegion>? CreateDummyTrailingRegion(this SimpleRegion? region, double width = 5)
    {
        if (region is null) return null;
        
        // Needs at least one rectangle.
        var lastRect = region.Rectangles[^1];

        // Shares the last rectangle's top and bottom; with right edge 100 and default width 5 it
        // spans 100 to 105.
        var newRect = new Rectangle(new(lastRect.Right, lastRect.Top), new(lastRect.Right + width, lastRect.Bottom));

        // Keeps the page index; the result holds one region.
        return (region with { Rectangles = new[] { newRect }.AsImmutableList() })
            .ToEnumerable()
            .AsImmutableList();
    }
}
