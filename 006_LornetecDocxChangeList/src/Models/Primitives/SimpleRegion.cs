using Lornetec.PDF.Common.Primitives;
using Lornetec.Utilities.NetStandard.Collections;

namespace Lornetec.Docx.ChangeList.Models.Primitives;

/// <summary>
/// A simple non-composed region on a PDF page.
/// </summary>
/// <param name="PageIndex">Page index</param>
/// <param name="Rectangles">Rectangles showing the region</param>
public record SimpleRegion(
    int                        PageIndex,
    ImmutableList<Rectangle>   Rectangles
);
