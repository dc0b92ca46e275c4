using System.Collections.Generic;
using System.Linq;

using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// A top-level cell's blocks with their page-absolute lines. <see cref="Blocks"/>
/// holds <see cref="ParagraphFrame"/>s and/or nested <see cref="TableFrame"/>s.
/// </summary>
/// <param name="RowIndex">Zero-based row the cell starts in.</param>
/// <param name="StartColumn">First grid column covered.</param>
/// <param name="EndColumn">Last grid column covered (inclusive).</param>
/// <param name="Bounds">Geometric cell rectangle.</param>
/// <param name="Cell">The source cell model.</param>
/// <param name="Blocks">Nested frames within the cell, in document order.</param>
public sealed record CellFrame(
    int RowIndex,
    int StartColumn,
    int EndColumn,
    LayoutRect Bounds,
    TableCell Cell,
    IReadOnlyList<BlockFrame> Blocks
)
{
    // Derived lazily from Blocks.
    private readonly IReadOnlyList<LineFrame> _lines =
        new LazyLineList(() => Blocks.SelectMany(block => block.Lines).ToArray());

    /// <summary>Merge aggregate content height; set for continuation segments.</summary>
    internal double MergeContentHeight { get; init; }

    /// <summary>Starting x of content column 0.</summary>
    internal double ContentX { get; init; }

    /// <summary>Width in which block text wraps.</summary>
    internal double ContentWidth { get; init; }

    /// <summary>
    /// Copy constructor for `with` expressions. It must copy every member by hand, including
    /// init-only ones like MergeContentHeight, ContentX and ContentWidth, or a copy would fall back
    /// to defaults.
    /// </summary>
    private CellFrame(CellFrame original)
    {
        RowIndex = original.RowIndex;
        StartColumn = original.StartColumn;
        EndColumn = original.EndColumn;
        Bounds = original.Bounds;
        Cell = original.Cell;
        Blocks = original.Blocks;
        MergeContentHeight = original.MergeContentHeight;
        ContentX = original.ContentX;
        ContentWidth = original.ContentWidth;
        // Rebuilt rather than copied. The captured lambda reads this instance's Blocks, so a `with
        // { Blocks = ... }` copy yields its own lines instead of the source cell's cached lines.
        // Nothing is computed until Lines is first read.
        _lines = new LazyLineList(
            () => Blocks.SelectMany(block => block.Lines).ToArray());
    }

    /// <summary>
    /// All paragraph lines in the cell, in layout order.
    /// </summary>
    public IReadOnlyList<LineFrame> Lines => _lines;
}
