/*
 * Groups the boxes on a page into paragraph blocks by recursive XY-cut. It sweeps box extents
 * along x to find columns with empty gaps between them, then sweeps each kept column group along y
 * to find rows, and keeps alternating until no split passes its thresholds. All work is done on
 * integer indexes into one shared bounds list, and those indexes are mapped back to the caller's
 * items only at the end. Thresholds come from the page size and travel in ParameterBlock values:
 * the first pass uses coarser copies and hands the base values down one level. Each split also
 * records an XYCut rectangle that spans the gap it crosses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.Common.Primitives;
using Lornetec.Utilities.NetStandard.Extensions;
using static Lornetec.Utilities.NetStandard.Algorithms.Scanline;

namespace Lornetec.PDF.PDFiumTextExtraction.TextExtraction.Segmentation
{
    /// <summary>
    /// Tools and algorithms for recovering the structure of a document from the arrangement
    /// of boxes in its pages.
    /// </summary>
    public static class SegmentationTools
    {
        /// <summary>
        /// Applies the XY-cut algorithm to divide the items in the list into
        /// columns and paragraphs.
        /// </summary>
        /// <remarks>
        /// This attempts only one pair of horizontal or vertical cuts between each adjacent region.
        /// It's <code>O(n log n)</code> on many practical inputs, but potentially
        /// <code>O(n²)</code> in theory.
        /// </remarks>
        public static XyCutDecomposition<T> FastCoarseXYCut<T>(
            Size pageSize, IEnumerable<T> items, Func<T, Rectangle> boundsSelector)
        {
            // All the work is delegated to CoarseXYCutter, which returns blocks of the caller's
            // items together with the cuts between them.
            return CoarseXYCutter.Segment(items, boundsSelector, pageSize);
        }

        private static class CoarseXYCutter
        {
            /// <summary>
            /// Works out the thresholds from the page size, decomposes the boxes by position in the
            /// list, then turns the index blocks back into item blocks.
            /// </summary>
            public static XyCutDecomposition<TItem> Segment<TItem>(IEnumerable<TItem> itemsEnumerable,
                Func<TItem, Rectangle> boundsSelector, Size pageSize)
            {
                // The input is enumerated only once, so positions in this list are the indexes the
                // cutter works on and later maps back.
                List<TItem> items = itemsEnumerable.ToList();
                if (items.Count == 0)
                    return new XyCutDecomposition<TItem>(Enumerable.Empty<SegmentationBlock<TItem>>(),
                        Enumerable.Empty<XYCut>());

                // The bounds are computed once here and then looked up by index at every level of
                // the recursion.
                List<Rectangle> bounds = items.ConvertAll(item => boundsSelector(item));

                // a ratio the thresholds are divided by to compensate for rotation and page size
                double a4Ratio = TextExtractionUtilities.A4PageSizeRatio(pageSize);

                // With a ratio of 1 and a 595 by 842 page, these give thresholdGap = max(16, 6.58)
                // = 16, columnGap = max(8, 4.65) = 8, and both lengths max(32, 26.3) = 32. A
                // larger ratio shrinks every threshold.
                double thresholdGap = Math.Max(16f, pageSize.Height / 128f) / a4Ratio;
                double columnGap = Math.Max(8f, pageSize.Width / 128f) / a4Ratio;
                double minPageLength = Math.Max(32f, Math.Max(pageSize.Width, pageSize.Height) / 32f) / a4Ratio;
                double lineLength = Math.Max(32f, Math.Max(pageSize.Width, pageSize.Height) / 32f) / a4Ratio;

                // minPageLength and lineLength come from the same formula, so
                // VerticalSplitterLineLength and VerticalSplitterYGap start out equal.
                ParameterBlock baseParameters = new ParameterBlock()
                {
                    HorizontalSplitterYGap = thresholdGap,
                    VerticalSplitterXGap = columnGap,
                    VerticalSplitterLineLength = minPageLength,
                    VerticalSplitterYGap = lineLength,
                };

                CutResult result = Decompose(bounds, baseParameters);
                // Each block's contents are indexes into items, so the blocks and cuts come back
                // in the order the recursion produced them.
                return new XyCutDecomposition<TItem>(
                    result.Paragraphs.Select(block => new SegmentationBlock<TItem>(block.Bounds,
                        block.Contents.Select(index => items[index]))),
                    result.Cuts);
            }

            /// <summary>
            /// The empty check matters only here; every recursive call below receives a non-empty
            /// group.
            /// </summary>
            private static CutResult Decompose(IReadOnlyList<Rectangle> boundsArray, ParameterBlock parameters)
            {
                if (boundsArray.Count == 0)
                    return new CutResult(new List<SegmentationBlock<int>>(), new List<XYCut>());

                // The top-level sweep uses doubled gaps and four times the line length, so only
                // wide separations split the page at first; with the base values above that means
                // 16, 32, 128 and 64. The base parameters go along as horizontalParameters, for
                // use at the next level.
                return VerticalCut(
                    boundsArray, Enumerable.Range(0, boundsArray.Count).ToList(), new ParameterBlock()
                    {
                        HorizontalSplitterYGap = 2.0 * parameters.HorizontalSplitterYGap,
                        VerticalSplitterXGap = 2.0 * parameters.VerticalSplitterXGap,
                        VerticalSplitterLineLength = 4.0 * parameters.VerticalSplitterLineLength,
                        VerticalSplitterYGap = 2.0 * parameters.VerticalSplitterYGap,
                    }, parameters);
            }

            /// <summary>
            /// Splits a group into columns. horizontalParameters, when present, is passed to
            /// HorizontalCut for its finer retry. When it is null, the recursion below this point
            /// keeps using parameters.
            /// </summary>
            private static CutResult VerticalCut(
                IReadOnlyList<Rectangle> boundsList,
                List<int> indexes,
                ParameterBlock parameters,
                ParameterBlock? horizontalParameters)
            {
                // A single box becomes its own block, using that box's bounds.
                if (indexes.Count == 1)
                {
                    List<SegmentationBlock<int>> single =
                        new List<SegmentationBlock<int>> { new SegmentationBlock<int>(boundsList[indexes[0]], indexes) };
                    return new CutResult(single, new List<XYCut>());
                }

                List<List<int>> columns = new List<List<int>>();

                // The group's overall height decides whether a gap alone can start a column, and
                // its top and bottom bound the vertical cut rectangles.
                Rectangle groupBounds = Rectangle.BoundingRectangle(indexes.Select(index => boundsList[index]));
                // Starting at infinity means the first box can never open a new column.
                double bottomBound = Double.PositiveInfinity;
                // Counts boxes whose x-range is still open at the current event; a column may only
                // end where this is zero.
                int activeCount = 0;
                List<int> currentColumn = new List<int>();

                foreach (ScanEvent<float> scanEvent in ScanEvents(indexes,
                             boundIndex => boundsList[boundIndex].Left,
                             boundIndex => boundsList[boundIndex].Right))
                {
                    if (scanEvent.IsRangeStart)
                    {
                        int blockIndex = indexes[scanEvent.ItemIndex];
                        Rectangle blockBounds = boundsList[blockIndex];

                        // A new column starts when no box spans this x, the gap past the furthest
                        // right edge exceeds VerticalSplitterXGap, and either the group is taller
                        // than VerticalSplitterLineLength or the gap also exceeds
                        // VerticalSplitterYGap. With 16, 128 and 64: a box at Left 220 after a
                        // furthest right of 200 splits a group 300 tall, but not one 100 tall.
                        if (activeCount == 0 && blockBounds.Left > bottomBound + parameters.VerticalSplitterXGap &&
                            (groupBounds.Height > parameters.VerticalSplitterLineLength ||
                             blockBounds.Left - bottomBound > parameters.VerticalSplitterYGap) &&
                            currentColumn.Count > 0)
                        {
                            columns.Add(currentColumn);
                            currentColumn = new List<int>();
                        }

                        activeCount++;
                        currentColumn.Add(blockIndex);
                        // bottomBound holds the largest right edge so far, so the gap test
                        // compares against every box seen.
                        bottomBound = Double.IsPositiveInfinity(bottomBound)
                            ? blockBounds.Right
                            : Math.Max(bottomBound, blockBounds.Right);
                    }
                    else
                    {
                        activeCount--;
                    }
                }

                // The last column is never closed inside the loop, so it is added here.
                columns.Add(currentColumn);

                List<Rectangle> columnBounds = columns.ConvertAll(blockGroup => Rectangle.BoundingRectangle(blockGroup.Select(itemIndex => boundsList[itemIndex])));

                // Entry i is read as whether to split after column i. That happens when the gap to
                // the next column exceeds four times VerticalSplitterYGap, or when both columns
                // are taller than the line length and the earlier one is wider than
                // VerticalSplitterYGap. Neighbouring columns that fail both tests are merged
                // again.
                List<bool> columnSplits =
                    columnBounds.SelectWithPrevious((previous, next)
                        => (next.Left - previous.Right > 4.0 * parameters.VerticalSplitterYGap) ||
                           (previous.Height > parameters.VerticalSplitterLineLength &&
                            next.Height > parameters.VerticalSplitterLineLength &&
                            previous.Width > parameters.VerticalSplitterYGap)).ToList();

                List<SegmentationBlock<int>> paragraphs = new List<SegmentationBlock<int>>();
                List<XYCut> cuts = new List<XYCut>();
                int index = 0;
                // Negative infinity marks that no group has been emitted yet, so no cut goes
                // before the first group.
                double cutY = Double.NegativeInfinity;

                foreach (List<List<int>> paragraphGroup in
                         columns.SplitAfter((group, groupIndex) =>
                             groupIndex < columnSplits.Count && columnSplits[groupIndex]))
                {
                    // Each merged group of columns is then split into rows with the same
                    // thresholds.
                    CutResult result = HorizontalCut(boundsList, paragraphGroup.Flatten().ToList(),
                        parameters, horizontalParameters);

                    paragraphs.AddRange(result.Paragraphs);
                    cuts.AddRange(result.Cuts);

                    // index is the position of this group's first column, so the view covers
                    // exactly its columns' bounds.
                    IReadOnlyList<Rectangle> paragraphBounds =
                        columnBounds.ViewRange(index, paragraphGroup.Count);
                    if (!Double.IsNegativeInfinity(cutY))
                    {
                        // The cut runs from the previous group's furthest right edge to this
                        // group's leftmost edge, over the full height of the region.
                        cuts.Add(new XYCut(XYCut.CutKind.Vertical,
                            Rectangle.FromEdges(cutY, paragraphBounds.Min(bounds => bounds.Left), groupBounds.Top,
                                groupBounds.Bottom, false)));
                    }

                    cutY = paragraphBounds.Max(bounds => bounds.Right);

                    index += paragraphGroup.Count;
                }

                return new CutResult(paragraphs, cuts);
            }

            /// <summary>
            /// The y-axis counterpart of VerticalCut. verticalSepParameters selects the thresholds
            /// for the column splits inside each row group, and allows one retry with them when no
            /// row split is found.
            /// </summary>
            private static CutResult HorizontalCut(
                IReadOnlyList<Rectangle> boundsList,
                List<int> indexes,
                ParameterBlock parameters,
                ParameterBlock? verticalSepParameters)
            {
                if (indexes.Count == 1)
                {
                    List<SegmentationBlock<int>> single =
                        new List<SegmentationBlock<int>> { new SegmentationBlock<int>(boundsList[indexes[0]], indexes) };
                    return new CutResult(single, new List<XYCut>());
                }

                List<List<int>> rows = new List<List<int>>();

                Rectangle groupBounds = Rectangle.BoundingRectangle(indexes.Select(index => boundsList[index]));
                // Despite its name, this tracks the largest bottom edge. Infinity keeps the first
                // box from opening a new row.
                double rightmostBound = Double.PositiveInfinity;
                int activeCount = 0;
                List<int> currentRow = new List<int>();

                foreach (ScanEvent<float> scanEvent in ScanEvents(indexes,
                             boundIndex => boundsList[boundIndex].Top,
                             boundIndex => boundsList[boundIndex].Bottom))
                {
                    if (scanEvent.IsRangeStart)
                    {
                        int blockIndex = indexes[scanEvent.ItemIndex];
                        Rectangle blockBounds = boundsList[blockIndex];

                        // The same test as for columns, along y. The gap must beat
                        // HorizontalSplitterYGap, and the group's width takes the place of its
                        // height.
                        if (activeCount == 0 && blockBounds.Top > rightmostBound + parameters.HorizontalSplitterYGap &&
                            (groupBounds.Width > parameters.VerticalSplitterLineLength ||
                             blockBounds.Top - rightmostBound > parameters.VerticalSplitterYGap) &&
                            currentRow.Count > 0)
                        {
                            rows.Add(currentRow);
                            currentRow = new List<int>();
                        }

                        activeCount++;
                        currentRow.Add(blockIndex);
                        // Like bottomBound in VerticalCut, this keeps the lowest bottom seen.
                        rightmostBound = Double.IsPositiveInfinity(rightmostBound)
                            ? blockBounds.Bottom
                            : Math.Max(rightmostBound, blockBounds.Bottom);
                    }
                    else
                    {
                        activeCount--;
                    }
                }

                rows.Add(currentRow);

                // With no gap along y, the group is tried again as columns using the finer
                // parameters. Passing null there stops a second retry. Without them, the whole
                // group becomes one block bounded by groupBounds.
                if (rows.Count == 1)
                {
                    if (verticalSepParameters is { } verticalParameters)
                    {
                        return VerticalCut(boundsList, indexes, verticalParameters, null);
                    }

                    List<SegmentationBlock<int>> segs =
                        new List<SegmentationBlock<int>> { new SegmentationBlock<int>(groupBounds, indexes) };
                    return new CutResult(segs, new List<XYCut>());
                }

                List<Rectangle> rowBounds = rows.ConvertAll(blockGroup =>
                    Rectangle.BoundingRectangle(blockGroup.Select(itemIndex => boundsList[itemIndex])));

                // && binds tighter than ||. Rows split when the gap exceeds twice
                // VerticalSplitterYGap, or when both rows are wider than half the line length.
                List<bool> rowSplits = rowBounds.SelectWithPrevious((previous, next) =>
                        next.Top - previous.Bottom > 2.0 * parameters.VerticalSplitterYGap ||
                        previous.Width > 0.5 * parameters.VerticalSplitterLineLength &&
                        next.Width > 0.5 * parameters.VerticalSplitterLineLength)
                    .ToList();
                // Rows were found but none is worth separating, so the same fallback as for a
                // single row applies.
                if (!rowSplits.AnyTrue())
                {
                    if (verticalSepParameters is { } verticalParameters)
                    {
                        return VerticalCut(boundsList, indexes, verticalParameters, null);
                    }

                    List<SegmentationBlock<int>> single = new List<SegmentationBlock<int>>
                    {
                        new SegmentationBlock<int>(groupBounds, indexes)
                    };
                    return new CutResult(single, new List<XYCut>());
                }

                List<SegmentationBlock<int>> paragraphs = new List<SegmentationBlock<int>>();
                List<XYCut> cuts = new List<XYCut>();
                int index = 0;
                double cutX = Double.NegativeInfinity;

                foreach (List<List<int>> rowGroup in
                         rows.SplitAfter((group, groupIndex) =>
                             groupIndex < rowSplits.Count && rowSplits[groupIndex]))
                {
                    // Each row group is cut into columns with the finer parameters when they were
                    // given, otherwise with the current ones. Passing null keeps any later level
                    // from retrying again.
                    CutResult result =
                        VerticalCut(boundsList, rowGroup.Flatten().ToList(),
                            verticalSepParameters ?? parameters, null);
                    paragraphs.AddRange(result.Paragraphs);
                    cuts.AddRange(result.Cuts);

                    IReadOnlyList<Rectangle> paragraphBounds =
                        rowBounds.ViewRange(index, rowGroup.Count);
                    if (!Double.IsNegativeInfinity(cutX))
                    {
                        // The cut spans the region's width, from the previous group's lowest
                        // bottom down to this group's highest top.
                        cuts.Add(new XYCut(XYCut.CutKind.Horizontal,
                            Rectangle.FromEdges(groupBounds.Left, groupBounds.Right, cutX,
                                paragraphBounds.Min(bounds => bounds.Top), false)));
                    }

                    cutX = paragraphBounds.Max(bounds => bounds.Bottom);

                    index += rowGroup.Count;
                }

                return new CutResult(paragraphs, cuts);
            }

            /// <summary>
            /// The paragraphs found in a region and the cuts that separate them.
            /// </summary>
            private readonly struct CutResult
            {
                /// <summary>
                /// Contents are indexes into the bounds list. Segment maps them to items.
                /// </summary>
                public readonly List<SegmentationBlock<int>> Paragraphs;
                public readonly List<XYCut> Cuts;

                /// <summary>
                /// The given lists are stored, not copied, and callers append them to their own
                /// results.
                /// </summary>
                public CutResult(List<SegmentationBlock<int>> paragraphs, List<XYCut> cuts)
                {
                    Paragraphs = paragraphs;
                    Cuts = cuts;
                }
            }

            /// <summary>
            /// The thresholds used when deciding where to cut.
            /// </summary>
            private struct ParameterBlock
            {
                /// <summary>
                /// The vertical gap a row must exceed to start a new row.
                /// </summary>
                public double HorizontalSplitterYGap;

                /// <summary>
                /// The horizontal gap a column must exceed to start a new column.
                /// </summary>
                public double VerticalSplitterXGap;

                /// <summary>
                /// The extent beyond which a region is long enough to be split.
                /// </summary>
                public double VerticalSplitterLineLength;

                /// <summary>
                /// The separation used to decide whether neighbouring groups are split apart.
                /// </summary>
                public double VerticalSplitterYGap;
            }
        }
    }

    /// <summary>
    /// An XY cut performed by the XY cut algorithm.
    /// </summary>
    public struct XYCut
    {
        /// <summary>
        /// Creates a cut.
        /// </summary>
        /// <param name="kind">The kind of cut (<see cref="CutKind.Horizontal"/> or <see cref="CutKind.Vertical"/>)</param>
        /// <param name="cut">The rectangle that delineates the cut.</param>
        public XYCut(CutKind kind, Rectangle cut)
        {
            // Kind tells which axis the gap lies across. Cut covers the gap between two
            // neighbouring groups and spans the whole region that was split.
            Kind = kind;
            Cut = cut;
        }

        /// <summary>
        /// The kind of cut (<see cref="CutKind.Horizontal"/> or <see cref="CutKind.Vertical"/>).
        /// </summary>
        public CutKind Kind { get; }

        /// <summary>
        /// The rectangle that delineates the cut.
        /// </summary>
        public Rectangle Cut { get; }

        /// <summary>
        /// The kind of cut (horizontal or vertical).
        /// </summary>
        public enum CutKind
        {
            /// <summary>
            /// A horizontal cut runs parallel to the top of the page.
            /// It separates paragraphs or smaller blocks that are at different vertical
            /// levels.
            /// </summary>
            Horizontal,

            /// <summary>
            /// A vertical cut runs parallel to the left of the page.
            /// It separates columns of paragraphs or blocks that are at different horizontal
            /// levels.
            /// </summary>
            Vertical
        }
    }
}
