/*
 * Stores the blocks and cuts of an XY-cut segmentation, copying both inputs into lists once so
 * later changes to the source sequences have no effect.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Lornetec.PDF.PDFiumTextExtraction.TextExtraction.Segmentation;

public class XyCutDecomposition<T>
{
    public IReadOnlyList<SegmentationBlock<T>> Blocks { get; }

    public IReadOnlyList<XYCut> Cuts { get; }

    public XyCutDecomposition(IEnumerable<SegmentationBlock<T>> blocks, IEnumerable<XYCut> cuts)
    {
        Blocks = blocks.ToList();
        Cuts = cuts.ToList();
    }
}
