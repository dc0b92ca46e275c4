using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.PDF.Compare;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Extensions;
using JetBrains.Annotations;
using Newtonsoft.Json;
using PdfPrimitive = Lornetec.PDF.Common.Primitives;

namespace Lornetec.Docx.ChangeList.Models.Primitives;

/// <summary>
/// An area in a document. Comprised of rectangles and outlines.
/// </summary>
[Serializable]
[PublicAPI]
public sealed record Region
{
    /// <summary>
    /// Only this constructor is used for deserialisation; the factories compute outlines, while
    /// deserialised data keeps whatever outlines it carries.
    /// </summary>
    [JsonConstructor]
    private Region(int pageIndex, ICollection<Rectangle> rectangles, ICollection<Path> outlines)
    {
        PageIndex = pageIndex;
        Rectangles = rectangles.AsImmutableList();
        Outlines = outlines.AsImmutableList();
    }

    /// <summary>
    /// Converts to the PDF primitive form so both overloads go through the same compression and
    /// outline step.
    /// </summary>
    public static Region From(int pageIndex, IEnumerable<Rectangle> rectangles)
    {
        return From(pageIndex,
            rectangles.Select(r => r.ToPdfPrimitive())
                .ToList());
    }

    public static Region From(int pageIndex, ICollection<PdfPrimitive::Rectangle> rectangles)
    {
        // Overlapping or adjacent rectangles are compressed first, so the stored rectangles and
        // the outlines traced from them describe the same reduced set.
        var compressedRectangles = RectangleOptimiser.Compress(rectangles)
            .AsList();


        // Outlines are traced from the union of the compressed rectangles, not from each
        // rectangle, so touching rectangles share one outline.
        var outlines = RectangleToOutlineConverter.FindOutlineFromUnionOfRectangle(compressedRectangles, 100f)
            .Select(path => Path.FromPoints(path.Select(Point.FromPdfPrimitive)))
            .ToList();

        return new Region(pageIndex,
            compressedRectangles.Select(Rectangle.FromPdfPrimitive)
            .ToList(),
            outlines);
    }

    /// <summary>
    /// The 0-based index of the page this region appears on.
    /// </summary>
    public int PageIndex { get; init; }

    /// <summary>
    /// The rectangles that make up this region.
    /// </summary>
    public ImmutableList<Rectangle> Rectangles { get; init; }

    /// <summary>
    /// The outlines of this region.
    /// </summary>
    public ImmutableList<Path> Outlines { get; init; }
}
