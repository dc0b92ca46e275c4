/*
 * Holds one set of per-page rectangle lists between Setup and Reset. Before any Setup and after
 * Reset, TextRegionBoundingBoxesByPage returns null.
 */
using System.Collections.Generic;
using Lornetec.PDF.Common.Primitives;

namespace Lornetec.PDF.PDFiumTextExtraction;


public class RegionsBoundingBoxesProvider
{
    private IReadOnlyList<IReadOnlyList<Rectangle>> TextRegionBoundingBoxesByPageInternal;

    public IReadOnlyList<IReadOnlyList<Rectangle>> TextRegionBoundingBoxesByPage => TextRegionBoundingBoxesByPageInternal;

    /// <summary>
    /// Setup replaces any earlier set. Passing null leaves HasBoxes false.
    /// </summary>
    public void Setup(IReadOnlyList<IReadOnlyList<Rectangle>> textRegionBoundingBoxesByPage)
    {
        TextRegionBoundingBoxesByPageInternal = textRegionBoundingBoxesByPage;
    }

    public void Reset()
    {
        TextRegionBoundingBoxesByPageInternal = null;
    }

    public bool HasBoxes => TextRegionBoundingBoxesByPageInternal is not null;
}
