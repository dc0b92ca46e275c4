/*
 * Scores how costly it is to read one text bound directly after another when putting a page's text
 * in order. The constructor builds lookups that the penalty methods later read and never change:
 * table membership per bound, region membership per bound, optional date flags, bound indices
 * sorted by Top, a page-level spread value and the combined page barriers. ExtendedDistanceBetween
 * runs every private penalty on a pair of bound indices, truncates each result to an int and keys
 * it by its penalty label. DistanceBetween sums those entries, and the static DistanceToStart and
 * DistanceToEnd score where a path begins and ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Lornetec.PDF.Common;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFiumTextExtraction.ReadingOrder.Penalties;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.PDF.PDFiumTextExtraction.ReadingOrder.Metrics;

/// <summary>
/// Coordinates are handled with Top less than Bottom, so a larger Top means lower on the page;
/// every "above" and "below" test in this class relies on that.
/// </summary>
public class ReadingOrderDistanceMetric
{
    public readonly Rectangle PageBounds;
    /// <summary>
    /// Obstacle, gutter and XY-cut barriers merged once in the constructor; the two barrier
    /// penalties query them by coordinate range.
    /// </summary>
    public readonly Barriers PageBarriers;
    private readonly Rectangle[] _bounds;
    /// <summary>
    /// Only these bounds take part in the Top-sorted lookup used by GetPreviousBound; _bounds can
    /// hold more entries than this list.
    /// </summary>
    private readonly IReadOnlyList<ReadingOrderBound> _boundsWithText;
    /// <summary>
    /// Values are indices into _bounds, ordered by ascending Top; OrderBy is stable, so bounds with
    /// equal Top keep their input order.
    /// </summary>
    private readonly int[] _sortedBoundsIndecesToBounds;
    private readonly ReadingOrderParameters _readingOrderParameters;
    /// <summary>
    /// One entry per bound: the index of the first table that contains the bound's center, or -1
    /// when no table does.
    /// </summary>
    private int[] _tableOrdering;
    /// <summary>
    /// One list per bound with the indices of every text region on this page that intersects it;
    /// the list is empty when region data is missing for the page.
    /// </summary>
    private List<List<int>> _regionOrdering;
    /// <summary>
    /// Only built when UseCvsReadingOrder is set, so both date penalties check that flag before
    /// indexing this array.
    /// </summary>
    private readonly bool[] _dateLikeness;

    private readonly RegionsBoundingBoxesProvider _regionsBoundingBoxesProvider;
    private readonly ComparisonContext _comparisonContext;
    /// <summary>
    /// Sum of downward Top steps between consecutive bounds divided by an expected gap;
    /// RenderingOrderState weakens its penalty when this exceeds 2.
    /// </summary>
    private readonly float _centeredState;
    /// <summary>
    /// Every coordinate difference is multiplied by this before it is compared with fixed
    /// thresholds such as 5, 10 or 60, or passed to SmoothDistance.
    /// </summary>
    private readonly double _convertPointToMillimeter;
    private readonly bool _isCreatedByMSWord;

    public ReadingOrderDistanceMetric(
        ReadingOrderPageInformation pageInformation,
        Rectangle[] bounds,
        IReadOnlyList<ReadingOrderBound> boundsWithText,
        ReadingOrderParameters readingOrderParameters,
        RegionsBoundingBoxesProvider regionsBoundingBoxesProvider,
        BarriersBuilder barriersBuilder,
        ComparisonContext comparisonContext)
    {
        // A null list becomes empty, so the sorting below yields an empty index array and
        // GetPreviousBound returns null for every bound.
        boundsWithText ??= Array.Empty<ReadingOrderBound>();
        PageBounds = pageInformation.PageBounds;
        _bounds = bounds;
        _boundsWithText = boundsWithText;
        _sortedBoundsIndecesToBounds = boundsWithText.OrderBy(bound => bound.Rectangle.Top).Select(bound => bound.Index).ToArray();
        _readingOrderParameters = readingOrderParameters;

        // Must be set before the barrier builders below are called, because each builder takes
        // this factor as an argument.
        _convertPointToMillimeter = TextExtractionUtilities.A4PageSizeRatio(PageBounds.Size);
        _regionsBoundingBoxesProvider = regionsBoundingBoxesProvider;
        _comparisonContext = comparisonContext;

        var barriersBuilderTemp = barriersBuilder;

        // Both association calls read _bounds, and the region one also reads
        // _regionsBoundingBoxesProvider, so those fields must be assigned first.
        AssociateTableIndeces(pageInformation);
        AssociateRegionIndeces(pageInformation);

        if (_comparisonContext.AlgoConfig.UseCvsReadingOrder)
        {
            _dateLikeness = DateHelper.IdentifyDateLikeNodes(boundsWithText, pageInformation);
        }

        // This uses every bound in the order given, not the Top-sorted list, so the result depends
        // on the order of the input array.
        _centeredState = DetermineCenteredStatus(bounds, pageInformation);
        PageBarriers = Barriers.Combine(
            barriersBuilderTemp.BarriersFromObstacles(pageInformation.Obstacles, _convertPointToMillimeter),
            barriersBuilderTemp.BarriersFromGutters(pageInformation.Gutters, _convertPointToMillimeter),
            barriersBuilderTemp.BarriersFromXYCuts(pageInformation.Cuts, _convertPointToMillimeter));

        _isCreatedByMSWord = pageInformation.PdfMetadata.IsCreatedByMSWord();
    }

    private double VerticalWordSpaceState(int iCurrentNode, int iNextNode)
    {
        var current = _bounds[iCurrentNode];
        var next = _bounds[iNextNode];

        // The penalty applies only when next lies wholly above current; any vertical overlap, or
        // next being lower, costs nothing.
        if (next.Bottom >= current.Top)
        {
            return 0; // perfect
        }

        // Only horizontal barriers lying in the vertical gap between next's bottom and current's
        // top can separate the two bounds.
        var horizontalBarriers = PageBarriers.GetHorizontalBarriers(next.Bottom, current.Top).ToList();

        var overlapRatio = _readingOrderParameters.BarrierOverlapFraction;

        // A barrier counts only if it spans both bounds far enough. With an overlap fraction of
        // 0.25, XMin must lie left of current.Left + 0.25 × current width, and XMax must lie right
        // of next.Right − 0.25 × next width.
        var pSpaceBetweenRows = horizontalBarriers
            .Where(b =>
                b.XMin < (1f - overlapRatio) * current.Left + overlapRatio * current.Right &&
                b.XMax > overlapRatio * next.Left + (1f - overlapRatio) * next.Right)
            .Select(b => b.Weight).ToList();

        if (!pSpaceBetweenRows.Any())
        {
            return 0;
        }

        var powerToTransformPSpaceBetweenRows = _readingOrderParameters.CombineMultipleHorizontalBarrierPower;
        // Combines the weights as a p-norm: with weights 3 and 4 and power 2 the value is sqrt(9 +
        // 16) = 5. The added 0 leaves the sum unchanged and keeps it from being empty.
        var rawStateValue = Math.Pow(pSpaceBetweenRows.Concat(new[] { 0d }).Sum(p => Math.Pow(p, powerToTransformPSpaceBetweenRows)), 1f / powerToTransformPSpaceBetweenRows);

        float heScale = _readingOrderParameters.HorizontalBarrierScaleFactor;
        float heConstant = _readingOrderParameters.HorizontalBarrierConstantFactor;
        return heScale * rawStateValue + heConstant;
    }

    private double PageWrapWordSpaceState(int iCurrentNode, int iNextNode)
    {
        var current = _bounds[iCurrentNode];
        var next = _bounds[iNextNode];

        // The penalty applies only when next lies wholly to the left of current, as when text
        // wraps back to a column on the left.
        if (next.Right >= current.Left)
        {
            return 0; // perfect
        }

        var overlapRatio = _readingOrderParameters.BarrierOverlapFraction;

        // Check if there are HorizontalBarriers between rows.
        if (next.Top > current.Bottom)
        {
            var horizontalBarriers = PageBarriers.GetHorizontalBarriers(current.Bottom, next.Top).ToList();
            // If there's vertical space between bounds with barriers, we need to consider that for the word wrap penalty
            var hasBarriersBetweenRows = horizontalBarriers.Any(b =>
                    b.XMin < (1f - overlapRatio) * current.Left + overlapRatio * current.Right &&
                    b.XMax > overlapRatio * next.Left + (1f - overlapRatio) * next.Right);

            if (hasBarriersBetweenRows)
            {
                Rectangle nextUpper = GetPreviousBound(iNextNode);
                // No bound above next overlaps it by more than half its width, so nothing blocks
                // the wrap and no penalty is given.
                if (nextUpper is null) return 0;

                // Only when a gap separates next from the bound above it do the barrier positions
                // decide the result; if the two touch or overlap, the else branch returns 0.
                if (nextUpper.Bottom < next.Top)
                {
                    // The lowest crossing barrier, meaning the largest Y. The filter matches the
                    // one that set hasBarriersBetweenRows, so Max never sees an empty sequence.
                    var bottomOfCurrentNodeColumn = horizontalBarriers.Where(b =>
                            b.XMin < (1f - overlapRatio) * current.Left + overlapRatio * current.Right &&
                            b.XMax > overlapRatio * next.Left + (1f - overlapRatio) * next.Right)
                        .Max(barrier => barrier.Y);

                    // The bound above next starts higher than that barrier, so it belongs to the
                    // same column block as next, and wrapping to next is not penalized.
                    if (nextUpper.Top < bottomOfCurrentNodeColumn)
                    {
                        return 0;
                    }
                }
                else
                {
                    return 0;
                }
            }
        }

        // Vertical barriers in the horizontal gap between next's right edge and current's left
        // edge. They are filtered by the same overlap-fraction rule as the horizontal case,
        // applied on the Y axis.
        var pSpaceBetweenRows = PageBarriers.GetVerticalBarriers(next.Right, current.Left).ToList()
            .Where(b =>
                b.YMin < (1f - overlapRatio) * current.Top + overlapRatio * current.Bottom &&
                b.YMax > overlapRatio * next.Top + (1f - overlapRatio) * next.Bottom)
            .Select(b => b.Weight)
            .ToList();

        if (!pSpaceBetweenRows.Any())
        {
            return 0;
        }

        var powerToTransformPSpaceBetweenRows = _readingOrderParameters.CombineMultipleVerticalBarrierPower;
        // Same p-norm combination as in VerticalWordSpaceState, but using the vertical-barrier
        // power, scale and constant.
        var rawStateValue = Math.Pow(pSpaceBetweenRows.Concat(new[] { 0d }).Sum(p => Math.Pow(p, powerToTransformPSpaceBetweenRows)), 1f / powerToTransformPSpaceBetweenRows);

        float veScale = _readingOrderParameters.VerticalBarrierScaleFactor;
        float veConstant = _readingOrderParameters.VerticalBarrierConstantFactor;
        return veScale * rawStateValue + veConstant;
    }

    /// <summary>
    /// Walks upward from next through the Top-sorted bounds and returns the nearest one that covers
    /// more than half of the narrower width. If the index is not in the sorted list, IndexOf gives
    /// -1, the loop starts at -2 and never runs, so the result is null.
    /// </summary>
    private Rectangle GetPreviousBound(int nextIndexOfBounds)
    {
        var nextBounds = _bounds[nextIndexOfBounds];

        // Iterate through _sortedBoundsIndecesToBounds. Whenever a bound with greater than 50% horizontal
        // overlap with the provided bounds is found, return immediately.
        var indexToStopAt = Array.IndexOf(_sortedBoundsIndecesToBounds, nextIndexOfBounds) - 1; // Starts at the bound directly before nextBounds
        for (int index = indexToStopAt; index >= 0; index--)
        {
            var potentialPrevBound = _bounds[_sortedBoundsIndecesToBounds[index]];
            var overlapPercentage = ComputeHorizontalOverlap(potentialPrevBound, nextBounds);
            if (overlapPercentage > 0.5)
            {
                return potentialPrevBound;
            }
        }

        return null;
    }

    private void AssociateTableIndeces(ReadingOrderPageInformation pageInformation)
    {
        // Bounds that match no table keep -1. The inner break makes the lowest-indexed matching
        // table win when tables overlap.
        _tableOrdering = new int[_bounds.Length];
        for (int i = 0; i < _bounds.Length; i++)
        {
            _tableOrdering[i] = -1;
            for (int j = 0; j < pageInformation.Tables.Length; j++)
            {
                if (pageInformation.Tables[j].ContainsPoint(_bounds[i].Center, 0.001f))
                {
                    _tableOrdering[i] = j;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Every bound gets its own list, even when no region data exists, so
    /// TableOpeningBeforeCrossingTheRegionsState can index any bound without a null check.
    /// </summary>
    private void AssociateRegionIndeces(ReadingOrderPageInformation pageInformation)
    {
        _regionOrdering = new List<List<int>>();
        for (int i = 0; i < _bounds.Length; i++)
        {
            var resIndeces = new List<int>();
            _regionOrdering.Add(resIndeces);
        }

        // Returns bounding boxes of text regions in this page. Each region is represented as a 2d array of rectangles.
        var regionBoundingBoxesInThisPage = _regionsBoundingBoxesProvider.TextRegionBoundingBoxesByPage;

        // When there is no data or too few pages, every list stays empty and the region penalty is
        // 0 for every pair.
        if (regionBoundingBoxesInThisPage == null || regionBoundingBoxesInThisPage.Count <= pageInformation.PageIndex)
        {
            return;
        }

        // Returns array of text regions in the current page.
        var textRegionBoundingBoxes = regionBoundingBoxesInThisPage[pageInformation.PageIndex];

        for (int i = 0; i < _bounds.Length; i++)
        {
            var textBound = _bounds[i];

            // Get the rectangle bounding box for each region based on this page index.
            for (int j = 0; j < textRegionBoundingBoxes.Count; j++)
            {
                var textRegionBoundingBox = textRegionBoundingBoxes[j];

                // A bound can intersect several regions, and each intersecting region index is
                // recorded in ascending order.
                if (textRegionBoundingBox.Intersects(textBound))
                {
                    _regionOrdering[i] ??= new List<int>();
                    _regionOrdering[i].Add(j);
                }
            }
        }
    }

    /// <summary>
    /// Removes bounds that form horizontal bands of at least three vertically overlapping bounds.
    /// The bounds are walked in ascending (Top, Bottom) order and each is compared only with the
    /// one before it.
    /// </summary>
    private static List<Rectangle> FilterOutHeaders(IReadOnlyList<Rectangle> filteredBounds)
    {
        if (!filteredBounds.Any())
        {
            return filteredBounds.ToList();
        }

        var headerIndex = new bool[filteredBounds.Count];

        // Column-organized pages tend to have headers at the top, so we must remove them
        var sortedBounds = filteredBounds.Select((header, index) => (header.Top, header.Bottom, OriginalIndex: index)).Ordered().ToList();
        var intersectedRows = new List<int>();
        var previous = sortedBounds[0];
        var overlapThreshold = 0.5;
        foreach (var current in sortedBounds.Skip(1))
        {
            var maxHeight = Math.Min(current.Bottom - current.Top, previous.Bottom - previous.Top);
            // Overlap is measured against the shorter of the two heights. Heights 10 and 20 with 8
            // shared units give 0.8, which joins the current run.
            var overlap = (Math.Min(current.Bottom, previous.Bottom) - Math.Max(current.Top, previous.Top)) / maxHeight;

            if (overlap > overlapThreshold)
            {
                // If this is the first element in intersected rows, append previous, because previous bound is
                // not included in intersection is not included in the other list, but is part of this intersection
                if (intersectedRows.Count == 0)
                {
                    intersectedRows.Add(previous.OriginalIndex);
                }
                intersectedRows.Add(current.OriginalIndex);
            }
            else
            {
                // If 3 or more bounds intersect, that is a header
                if (intersectedRows.Count >= 3)
                {
                    foreach (var row in intersectedRows)
                    {
                        headerIndex[row] = true;
                    }
                }
                intersectedRows.Clear();
            }
            previous = current;
        }

        // The loop only flushes a run when it meets a non-overlapping bound, so a run that reaches
        // the last sorted bound is checked here.
        if (intersectedRows.Count >= 3)
        {
            foreach (var row in intersectedRows)
            {
                headerIndex[row] = true;
            }
        }

        // headerIndex uses original positions, so the result keeps the input order minus the
        // flagged bounds.
        return filteredBounds.Where((header, index) => !headerIndex[index]).ToList();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private double TableOpeningBeforeCrossingTheStreamState(int iCurrentNode, int iNextNode)
    {
        // Charged when current is inside a table and next is either in a different table or in
        // none; starting outside a table is never charged.
        if (_tableOrdering[iCurrentNode] != -1 && _tableOrdering[iCurrentNode] != _tableOrdering[iNextNode])
        {
            return _readingOrderParameters.LeavingTablesPenalty;
        }

        return 0;
    }

    /// <summary>
    /// Adds up only the downward steps of Top between consecutive bounds and divides by the
    /// expected gap. For a page 792 high with no gutters, the expected gap is max(1, −300 + 990) =
    /// 690, so Top steps adding up to 1380 give 2.
    /// </summary>
    private static float DetermineCenteredStatus(IEnumerable<Rectangle> bounds, ReadingOrderPageInformation pageInformation)
    {
        var gapBetweenColumns = pageInformation.Gutters.Sum(gutter => gutter.Height);
        var expectedGap = Math.Max(1, -300 + 1.25f * pageInformation.PageBounds.Height + 0.5f * gapBetweenColumns);
        return bounds.SelectWithPrevious((prev, next) => Math.Max(0, next.Top - prev.Top)).Sum() / expectedGap;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private double VerticalDiscretenessBreakingState(int iCurrentNode, int iNextNode)
    {
        // Applies only when both bounds are in the same table and next lies wholly above current.
        if (_tableOrdering[iCurrentNode] != -1 && _tableOrdering[iCurrentNode] == _tableOrdering[iNextNode])
        {
            var first = _bounds[iCurrentNode];
            var second = _bounds[iNextNode];

            if (first.Top > second.Bottom)
            {
                return _readingOrderParameters.DontLetItGoUpInATablePenalty;
            }
        }

        return 0;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private double VerticalDiscretenessBreakingAfterDate(int iCurrentNode, int iNextNode)
    {
        if (!_comparisonContext.AlgoConfig.UseCvsReadingOrder)
        {
            return 0;
        }

        var firstBound = _bounds[iCurrentNode];
        var secondBound = _bounds[iNextNode];

        // Negative when next's top is above current's bottom. The value is in the same scaled
        // units as the other thresholds in this class.
        var deltaY = (secondBound.Top - firstBound.Bottom) * _convertPointToMillimeter;

        // Both date penalties check UseCvsReadingOrder before this point, and _dateLikeness is
        // non-null only when that flag is set.
        if (_dateLikeness[iCurrentNode] && deltaY < -60)
        {
            return _readingOrderParameters.DontGoUpAfterADatePenalty;
        }

        return 0;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private double VerticalDiscretenessBreakingBetweenDates(int iCurrentNode, int iNextNode)
    {
        if (!_comparisonContext.AlgoConfig.UseCvsReadingOrder)
        {
            return 0;
        }

        var firstBound = _bounds[iCurrentNode];
        var secondBound = _bounds[iNextNode];

        var deltaY = (secondBound.Top - firstBound.Bottom) * _convertPointToMillimeter;

        // Charged when both bounds are date-like and next starts more than 10 scaled units below
        // current's bottom.
        if (_dateLikeness[iCurrentNode] && _dateLikeness[iNextNode] && deltaY > 10)
        {
            return _readingOrderParameters.DontGoBetweenDatesPenalty;
        }

        return 0;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private double TableOpeningBeforeCrossingTheRegionsState(int iCurrentNode, int iNextNode)
    {
        List<int> rootNodIndeces = _regionOrdering[iCurrentNode];
        List<int> nextNodIndeces = _regionOrdering[iNextNode];
        // Except gives the distinct regions current belongs to that next does not. Current in
        // regions {0, 2} and next in {2} gives 1 × DontLeaveRegionPenalty; entering extra regions
        // costs nothing.
        return rootNodIndeces.Except(nextNodIndeces).Count() * _readingOrderParameters.DontLeaveRegionPenalty;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static double ComputeHorizontalOverlap(Rectangle a, Rectangle b)
    {
        float horizontalOverlap = Math.Min(a.Right, b.Right) - Math.Max(a.Left, b.Left);
        if (horizontalOverlap <= 0.0f)
        {
            return 0.0;
        }

        float reference = Math.Min(a.Width, b.Width);
        return horizontalOverlap / reference;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static double ComputeVerticalOverlap(Rectangle a, Rectangle b)
    {
        float verticalOverlap = Math.Min(a.Bottom, b.Bottom) - Math.Max(a.Top, b.Top);
        if (verticalOverlap <= 0.0f)
        {
            return 0.0;
        }

        float reference = Math.Min(a.Height, b.Height);
        return verticalOverlap / reference;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private double RenderingOrderState(int iCurrentNode, int iNextNode)
    {
        // Inside one table, stepping back to an earlier-rendered bound costs the in-table multiple
        // of the maximum penalty. The column factor below is not applied to this case.
        if (_tableOrdering[iCurrentNode] != -1 && _tableOrdering[iCurrentNode] == _tableOrdering[iNextNode] &&
            iCurrentNode > iNextNode)
        {
            return _readingOrderParameters.InTableRenderingOrderMultiple * _readingOrderParameters.MaximumRenderingOrderPenalty;
        }

        // Following the rendering order exactly, from index k to k + 1, is free.
        if (iCurrentNode == iNextNode - 1)
        {
            return 0.0;
        }

        float penalty = _readingOrderParameters.MaximumRenderingOrderPenalty;
        float globalMultiple = _readingOrderParameters.GlobalRenderingOrderPenaltyFactor;
        // Forward jumps are scaled by the global factor and backward jumps take the full penalty.
        float numerator = iCurrentNode < iNextNode
            ? penalty * globalMultiple
            : penalty;

        // A spread value of 2 or less gives factor 1; a value of 3 gives 1 + 2 × 1 = 3, which cuts
        // the penalty to a third.
        var columnFactor = 1f + 2f * Math.Max(0, _centeredState - 2);

        return numerator / columnFactor;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private double MicrosoftWordRenderingOrderState(int iCurrentNode, int iNextNode)
    {
        if (!_isCreatedByMSWord)
        {
            return 0;
        }

        // Reuses the full rendering-order penalty, table case included, and scales it only for
        // pages whose metadata marks them as created by Word.
        var renderingOrderState = RenderingOrderState(iCurrentNode, iNextNode);
        return _readingOrderParameters.MicrosoftWordRenderingOrderPenaltyScale * renderingOrderState;
    }

    private double BlockConfigurationState(int iCurrentNode, int iNextNode)
    {
        var blockConfiguration = ComputeOverlap(iCurrentNode, iNextNode);
        float scaleFactor = _readingOrderParameters.BlockConfigurationPenaltyScaleFactor;

        // Keeps overlap scores near 1 high and shrinks middle values. With scale 4: a score of 1
        // gives max(1, 0.25) = 1, a score of 0.9 gives max(0.6, 0.225) = 0.6, and a score of 0.5
        // gives max(−1, 0.125) = 0.125.
        double penalizeIfMixed = Math.Max(
            scaleFactor * blockConfiguration - (scaleFactor - 1),
            blockConfiguration / scaleFactor
        );

        return _readingOrderParameters.MaximumBlockConfigurationPenalty * penalizeIfMixed;
    }

    /// <summary>
    /// Places next against current on each axis with codes 1 to 6 and looks up a cost from 0 to 1
    /// for that pair of codes. Code 1 means wholly left or above, 2 means it starts before and ends
    /// inside, 3 means it spans, 4 means it lies inside, 5 means it starts inside and ends after,
    /// and 6 means wholly right or below.
    /// </summary>
    private double ComputeOverlap(int iCurrentNode, int iNextNode)
    {
        Rectangle firstBound = _bounds[iCurrentNode];
        Rectangle secondBound = _bounds[iNextNode];

        // Column configuration
        bool isColumnConfiguration = firstBound.Left < secondBound.Right && secondBound.Left < firstBound.Right;
        float horizontalOverlapInMillimeters = isColumnConfiguration ? Math.Min(firstBound.Right, secondBound.Right) - Math.Max(firstBound.Left, secondBound.Left) : 0.0f;
        // Shared width over the narrower width, or 0 when the bounds do not overlap horizontally;
        // this is the same measure as ComputeHorizontalOverlap.
        float horizontalOverlap = isColumnConfiguration ? horizontalOverlapInMillimeters / Math.Min(firstBound.Width, secondBound.Width) : 0.0f;

        // Row configuration
        bool isRowConfiguration = firstBound.Top < secondBound.Bottom && secondBound.Top < firstBound.Bottom;
        float verticalOverlapInMillimeters = isRowConfiguration ? Math.Min(firstBound.Bottom, secondBound.Bottom) - Math.Max(firstBound.Top, secondBound.Top) : 0.0f;
        float verticalOverlap = isRowConfiguration ? verticalOverlapInMillimeters / Math.Min(firstBound.Height, secondBound.Height) : 0.0f;

        // Enclosed
        bool isEnclosedConfiguration = isColumnConfiguration && isRowConfiguration;
        float intersectionArea = isEnclosedConfiguration ? horizontalOverlapInMillimeters * verticalOverlapInMillimeters : 0.0f;
        // Intersection area over the smaller area, nonzero only when the bounds overlap on both
        // axes.
        float intersectionOverlap = isEnclosedConfiguration ? intersectionArea / Math.Min(firstBound.Area, secondBound.Area) : 0.0f;

        float horizontalSeparation = 1 - intersectionOverlap;
        float horizontalSeparationFromPrevious = 1 - horizontalOverlap;
        float verticalSeparationFromPrevious = 1 - verticalOverlap;

        // Both values are capped at 1 by SmoothDistance, so pairs whose tops and lefts, or bottoms
        // and rights, are close get small factors.
        double verticalDistanceFromPreviousTop = SmoothDistance((secondBound.Top - firstBound.Top) * _convertPointToMillimeter, (secondBound.Left - firstBound.Left) * _convertPointToMillimeter);
        double verticalDistanceFromPreviousBottom = SmoothDistance((secondBound.Bottom - firstBound.Bottom) * _convertPointToMillimeter, (secondBound.Right - firstBound.Right) * _convertPointToMillimeter);

        int rowConfigurationProperties;
        // Edges that are equal fall into the lower code, because every comparison here uses <=.
        if (secondBound.Left <= firstBound.Left)
        {
            if (secondBound.Right <= firstBound.Left)
            {
                rowConfigurationProperties = 1;
            }
            else if (secondBound.Right <= firstBound.Right)
            {
                rowConfigurationProperties = 2;
            }
            else
            {
                rowConfigurationProperties = 3;
            }
        }
        else if (secondBound.Left <= firstBound.Right)
        {
            if (secondBound.Right <= firstBound.Right)
            {
                rowConfigurationProperties = 4;
            }
            else
            {
                rowConfigurationProperties = 5;
            }
        }
        else // secondBound.Left > firstBound.Right
        {
            rowConfigurationProperties = 6;
        }

        int colConfigurationProperties;
        if (secondBound.Top <= firstBound.Top)
        {
            if (secondBound.Bottom <= firstBound.Top)
            {
                colConfigurationProperties = 1;
            }
            else if (secondBound.Bottom <= firstBound.Bottom)
            {
                colConfigurationProperties = 2;
            }
            else
            {
                colConfigurationProperties = 3;
            }
        }
        else if (secondBound.Top <= firstBound.Bottom)
        {
            if (secondBound.Bottom <= firstBound.Bottom)
            {
                colConfigurationProperties = 4;
            }
            else
            {
                colConfigurationProperties = 5;
            }
        }
        else // secondBound.Top > firstBound.Bottom
        {
            colConfigurationProperties = 6;
        }

        // Every code pair from 1 to 6 has an arm. Next wholly to the right, code 6, or wholly
        // below, code 6, costs 0; next wholly above, code 1, costs 1 except when it also lies
        // inside or to the right. The other arms take the smallest of several factors, each from 0
        // to 1, so the cost is low when any one of them shows a clean layout.
        return (rowConfigurationProperties, colConfigurationProperties) switch
        {
            (1, 1) => 1.0,
            (1, 2) => 1.0,
            (1, 3) => 1.0,
            (1, 4) => 1.0 * SmoothDistance((firstBound.Bottom - secondBound.Top) * _convertPointToMillimeter),
            (1, 5) => 1.0 * SmoothDistance((firstBound.Bottom - secondBound.Top) * _convertPointToMillimeter),
            (1, 6) => 0.0,
            (2, 1) => 1.0,
            (2, 2) => 1.0 * MinFactors(verticalDistanceFromPreviousTop, horizontalSeparation),
            (2, 3) => 1.0 * MinFactors(verticalDistanceFromPreviousTop, horizontalSeparationFromPrevious),
            (2, 4) => 1.0 * MinFactors(
                verticalDistanceFromPreviousTop,
                horizontalSeparationFromPrevious,
                SmoothDistance((secondBound.Top - firstBound.Bottom) * _convertPointToMillimeter)
            ),
            (2, 5) => 1.0 * MinFactors(
                Math.Max(verticalOverlap - horizontalOverlap, 0.0f),
                horizontalSeparation,
                verticalDistanceFromPreviousTop,
                verticalDistanceFromPreviousBottom,
                SmoothDistance((secondBound.Top - firstBound.Bottom) * _convertPointToMillimeter),
                SmoothDistance((secondBound.Right - firstBound.Left) * _convertPointToMillimeter)
            ),
            (2, 6) => 0.0,
            (3, 1) => 1.0,
            (3, 2) => 1.0 * MinFactors(verticalDistanceFromPreviousTop, verticalSeparationFromPrevious),
            (3, 3) => 0.0,
            (3, 4) => 0.0,
            (3, 5) => 0.0,
            (3, 6) => 0.0,
            (4, 1) => 1.0,
            (4, 2) => 1.0 * MinFactors(verticalSeparationFromPrevious, verticalDistanceFromPreviousBottom),
            (4, 3) => 0.0,
            (4, 4) => 0.0,
            (4, 5) => 0.0,
            (4, 6) => 0.0,
            (5, 1) => 1.0 * SmoothDistance((firstBound.Right - secondBound.Left) * _convertPointToMillimeter, horizontalSeparationFromPrevious),
            (5, 2) => 1.0 * MinFactors(
                Math.Max(horizontalOverlap - verticalOverlap, 0.0f),
                horizontalSeparation,
                verticalDistanceFromPreviousTop,
                verticalDistanceFromPreviousBottom,
                SmoothDistance((firstBound.Right - secondBound.Left) * _convertPointToMillimeter)
            ),
            (5, 3) => 0.0,
            (5, 4) => 0.0,
            (5, 5) => 0.0,
            (5, 6) => 0.0,
            (6, 1) => 0.0,
            (6, 2) => 0.0,
            (6, 3) => 0.0,
            (6, 4) => 0.0,
            (6, 5) => 0.0,
            (6, 6) => 0.0,
            _ => throw new CasesNotExhaustiveException("Programming error.")
        };
    }

    private double GoingUpPenaltyState(int iCurrentNode, int iNextNode)
    {
        var firstBound = _bounds[iCurrentNode];
        var secondBound = _bounds[iNextNode];

        // Positive only when next lies wholly above current, and equal to the size of that upward
        // gap.
        var deltaY = (firstBound.Top - secondBound.Bottom) * _convertPointToMillimeter;

        // Upward gaps of up to 5 scaled units are allowed. For larger gaps, a gap of 15 with
        // constant 2, multiple 1 and power 1 costs 2 + 15 = 17.
        if (deltaY <= 5)
        {
            return 0;
        }
        else
        {
            float constant = _readingOrderParameters.GoingUpPenaltyConstant;
            float multiple = _readingOrderParameters.GoingUpPenaltyMultiple;
            float power = _readingOrderParameters.GoingUpPenaltyPower;
            return constant + multiple * Math.Pow(deltaY, power);
        }
    }

    private double DistanceState(int iCurrentNode, int iNextNode)
    {
        var firstBound = _bounds[iCurrentNode];
        var secondBound = _bounds[iNextNode];

        var deltaY = (secondBound.Top - firstBound.Bottom) * _convertPointToMillimeter;
        // Distance from current's bottom-right corner to next's top-left corner, which is the path
        // a reader's eye follows from the end of one block to the start of the next.
        var distance = firstBound.BottomRightCorner.DistanceTo(secondBound.TopLeftCorner) * _convertPointToMillimeter;

        // When going down, we want to use the row height as our main element.
        // When going up, we want to use the (regularized) full distance there + the row height.
        double distanceTerm;
        // For a clear downward step of more than 10, the vertical gap is the main term; otherwise,
        // when next is level, higher or only a little lower, the weighted corner distance is used.
        if (deltaY > 10d)
        {
            distanceTerm = deltaY;
        }
        else
        {
            distanceTerm = _readingOrderParameters.DistancePenaltyRelativeWeight * distance;
        }

        float distanceScale = _readingOrderParameters.DistancePenaltyScale;
        float distancePower = _readingOrderParameters.DistancePenaltyRegularizationPower;
        float distanceConstant = _readingOrderParameters.DistancePenaltyConstant;

        // The corner distance is also added linearly through the constant, whichever term was
        // chosen above.
        return distanceScale * (Math.Pow(distanceTerm, distancePower) + distanceConstant * distance);
    }

    public int DistanceBetween(int previousNode, int nextNode)
    {
        // Each penalty is truncated separately before summing, so fractional parts are dropped per
        // term: 0.9 + 0.9 sums to 0, not 1.
        return ExtendedDistanceBetween(previousNode, nextNode).Values.Sum();
    }

    public Dictionary<string, int> ExtendedDistanceBetween(int previousNode, int nextNode)
    {
        Assert.That(
            previousNode >= 0 && previousNode < _bounds.Length,
            nameof(previousNode) + " >= 0 && " + nameof(previousNode) + " < " + nameof(_bounds) + ".Length");
        Assert.That(
            nextNode >= 0 && nextNode < _bounds.Length,
            nameof(nextNode) + " >= 0 && " + nameof(nextNode) + " < " + nameof(_bounds) + ".Length");

        // Each label must be unique, because a duplicate key in a collection initializer makes
        // Dictionary.Add throw.
        return new Dictionary<string, int>
        {
            { PenaltiesList.RenderingOrder.Label, (int)RenderingOrderState(previousNode, nextNode) },
            { PenaltiesList.BlockConfiguration.Label, (int)BlockConfigurationState(previousNode, nextNode) },
            { PenaltiesList.PenalizeGoingUp.Label, (int)GoingUpPenaltyState(previousNode, nextNode) },
            { PenaltiesList.Distance.Label, (int)DistanceState(previousNode, nextNode) },
            { PenaltiesList.HorizontalBarrier.Label, (int)VerticalWordSpaceState(previousNode, nextNode) },
            { PenaltiesList.VerticalBarrier.Label, (int)PageWrapWordSpaceState(previousNode, nextNode) },
            { PenaltiesList.LeavingTable.Label, (int)TableOpeningBeforeCrossingTheStreamState(previousNode, nextNode) },
            { PenaltiesList.DontGoUpInTable.Label, (int)VerticalDiscretenessBreakingState(previousNode, nextNode) },
            { PenaltiesList.DontGoUpAfterDate.Label, (int)VerticalDiscretenessBreakingAfterDate(previousNode, nextNode) },
            { PenaltiesList.DontGoBetweenDates.Label, (int)VerticalDiscretenessBreakingBetweenDates(previousNode, nextNode) },
            { PenaltiesList.LeavingRegion.Label, (int)TableOpeningBeforeCrossingTheRegionsState(previousNode, nextNode) },
            { PenaltiesList.MicrosoftWordRenderingOrder.Label, (int)MicrosoftWordRenderingOrderState(previousNode, nextNode) }
        };
    }

    public static int DistanceToStart(Rectangle startBounds)
    {
        // Lower values mean a better place to start. Left 100 and Top 40 give 5 + 4 + 0.85 ×
        // min(50, 40) = 43.
        return (int)(0.05 * startBounds.Left + 0.1 * startBounds.Top + 0.85 * Math.Min(0.5 * startBounds.Left, startBounds.Top));
    }

    public static int DistanceToEnd(Rectangle endBounds)
    {
        // Negated so that bounds further right and lower score lower. Right 500 and Bottom 700
        // give −1200.
        return (int)(-(endBounds.Right + endBounds.Bottom));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int DistanceAdditiveRecencyModifier(int optionIndex, int totalAvailableOptions)
    {
        // We want to reward options that are more recently rendered, especially options that are the LAST to be rendered.
        // Options that are rendered first (and last), don't get any rewards.
        // This can be tweaked to increase / decrease the magnitude of this penalty or to pivot how the rewards are computed.
        return (int)(_readingOrderParameters.MaximumNodeRecencyReward * (optionIndex + 1) / totalAvailableOptions);
    }

    private double SmoothDistance(params double[] distances)
    {
        // Adds the absolute values, scales them and caps the result at 1. With a smoothness scale
        // of 10, the inputs 3 and −4 give 0.7.
        return Math.Min(distances.Select(Math.Abs).Sum() / _readingOrderParameters.BlockConfigurationSmoothnessScale, 1);
    }

    internal static double MinFactors(params double[] factors)
    {
        // Every caller passes at least two factors, so Min always has input to work on.
        return factors.Min();
    }
}
