using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.Common.Primitives;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Ranges;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard;
using System.Collections.ObjectModel;

namespace Lornetec.PDF.Compare.ScrollAlignment
{
    [Serializable]
    public partial class ScrollingAlignment
    {
        readonly ReadOnlyCollection<Size> _leftPageSizes;
        readonly ReadOnlyCollection<Size> _rightPageSizes;
        readonly double _leftDocumentWidth;
        readonly double _rightDocumentWidth;
        readonly Dictionary<int, List<HighlightRegion>> _leftHighlightRegions;
        readonly Dictionary<int, List<HighlightRegion>> _rightHighlightRegions;
        readonly ReadOnlyCollection<EqualRegion> _equalRegions;
        
        List<AlignedPosition> _alignmentPoints;
        List<double> _alignmentLeftPageStarts;
        List<double> _alignmentRightPageStarts;
        double _alignmentLeftDocumentLength;
        double _alignmentRightDocumentLength;
        /// <summary>
        /// Page starts are running sums of page height plus spacing, seeded with 0, so there is one
        /// per page plus one past the last. Two pages 800 and 600 high with 8 spacing give starts 0,
        /// 808 and 1416, and a length of 1416 - 8 = 1408. The first page's start is therefore 0.
        /// </summary>
        private void ComputeAlignment(double leftPageSpacingPoints, double rightPageSpacingPoints)
        {
            _alignmentLeftPageStarts = _leftPageSizes
                .SelectAggregate(0d, (previousTop, pageSize) => previousTop + pageSize.Height + leftPageSpacingPoints)
                .ToList();
            // The trailing spacing after the last page is removed. Last() throws if there are no
            // pages.
            _alignmentLeftDocumentLength = _alignmentLeftPageStarts.Last() - leftPageSpacingPoints;
            _alignmentRightPageStarts = _rightPageSizes
                .SelectAggregate(0d, (previousTop, pageSize) => previousTop + pageSize.Height + rightPageSpacingPoints)
                .ToList();
            _alignmentRightDocumentLength = _alignmentRightPageStarts.Last() - rightPageSpacingPoints;
            var fullDocumentSegment = new DocumentSegment(new DocumentPosition(0), new DocumentPosition(_alignmentLeftDocumentLength));
            var fullRightDocumentSegment = new DocumentSegment(new DocumentPosition(0), new DocumentPosition(_alignmentRightDocumentLength));

            var leftPageStarts = _alignmentLeftPageStarts.Select(position => new Vector(0, position)).ToList();
            var rightPageStarts = _alignmentRightPageStarts.Select(position => new Vector(0, position)).ToList();

            // Equal regions use raw page-relative rectangles, offset by the page-start vector of
            // their own page in each document; page indexes must be within range.
            var equalAlignedSegments = _equalRegions.Select(equalRegion => new AlignedSegment(
                leftPageStarts[equalRegion.LeftPageIndex] + equalRegion.LeftRawBoundingRectangle,
                rightPageStarts[equalRegion.RightPageIndex] + equalRegion.RightRawBoundingRectangle,
                _leftDocumentWidth,
                _rightDocumentWidth)).ToList();

            // The result is the piecewise path that maps left positions to right positions for
            // synchronized scrolling.
            _alignmentPoints = CalculateDocumentPositionMapping(
                fullDocumentSegment: new AlignedSegment(fullDocumentSegment, fullRightDocumentSegment, 1),
                equalAlignedSegments: equalAlignedSegments).ToList();
        }

        public IEnumerable<Range<double>> GetApproximateLeftChangeFractionRanges()
        {
            foreach (var region in _leftHighlightRegions.OrderBy(kvp => kvp.Key).SelectMany(regions => regions.Value))
            {
                // Ranges are fractions of the total length. A region 100 to 150 in a 1408-long
                // document at offset 808 becomes roughly 0.645 to 0.681.
                var top = _alignmentLeftPageStarts[region.PageIndex];
                yield return new Range<double>((top + region.HighlightBoundingRectangle.Top) / _alignmentLeftDocumentLength, (top + region.HighlightBoundingRectangle.Bottom) / _alignmentLeftDocumentLength);
            }
        }

        public IEnumerable<Range<double>> GetApproximateRightChangeFractionRanges()
        {
            foreach (var region in _rightHighlightRegions.OrderBy(kvp => kvp.Key).SelectMany(regions => regions.Value))
            {
                var top = _alignmentRightPageStarts[region.PageIndex];
                yield return new Range<double>((top + region.HighlightBoundingRectangle.Top) / _alignmentRightDocumentLength, (top + region.HighlightBoundingRectangle.Bottom) / _alignmentRightDocumentLength);
            }
        }

        public ScrollingAlignment(
            IEnumerable<Size> leftPageSizes,
            IEnumerable<Size> rightPageSizes,
            IEnumerable<HighlightRegion> leftHighlightRegions,
            IEnumerable<HighlightRegion> rightHighlightRegions,
            IEnumerable<EqualRegion> equalRegions)
        {
            _leftPageSizes = leftPageSizes.ToReadOnlyCollection();
            _rightPageSizes = rightPageSizes.ToReadOnlyCollection();
            // Max throws on an empty page list, so each document needs at least one page.
            _leftDocumentWidth = _leftPageSizes.Max(size => size.Width);
            _rightDocumentWidth = _rightPageSizes.Max(size => size.Width);
            // Regions are sorted by page and then by top, so the change ranges come out in
            // document order.
            var leftEdits = leftHighlightRegions.GroupBy(edit => edit.PageIndex).OrderBy(group => group.Key).SelectMany(group => group.OrderBy(editRegion => editRegion.HighlightBoundingRectangle.Top)).ToList();
            var rightEdits = rightHighlightRegions.GroupBy(edit => edit.PageIndex).OrderBy(group => group.Key).SelectMany(group => group.OrderBy(editRegion => editRegion.HighlightBoundingRectangle.Top)).ToList();
            _leftHighlightRegions = leftEdits.GroupBy(editRegion => editRegion.PageIndex).DictionaryFromGrouping();
            _rightHighlightRegions = rightEdits.GroupBy(editRegion => editRegion.PageIndex).DictionaryFromGrouping();
            _equalRegions = equalRegions.ToReadOnlyCollection();

            // The same 8-point gap is used between pages in both documents.
            const double pageSpacingPoints = 8;
            ComputeAlignment(pageSpacingPoints, pageSpacingPoints);
        }

        static IEnumerable<AlignedPosition> CalculateDocumentPositionMapping(AlignedSegment fullDocumentSegment, IEnumerable<AlignedSegment> equalAlignedSegments)
        {
            var optimalAlignmentSegments = FindOptimalAlignment(equalAlignedSegments);
            // Smoothing is applied twice, so corners created by the first pass can be rounded
            // again when they are still sharp.
            return SmoothAlignmentPoints(SmoothAlignmentPoints(FindAlignmentPositions(fullDocumentSegment, optimalAlignmentSegments)));
        }

        /// <summary>
        /// Calculates the "Match Score" of a segment.
        /// The match score is a heuristic for how well a segment of document can be matched when aligned against other documents.
        /// Generally, longer segments have larger scores, but the score is not directly proportional because we are to diminish the
        /// score of very short segments since its easy to find very short matching segments, which aren't very informative.
        /// </summary>
        /// <returns>segment "Match Score"</returns>
        static double SegmentScore(double lengthInU, double alignmentWeight)
        {
            // We take log_2(lengthInU) - 4, with the length clamped between 32 and 128,
            // to ensure long segments don't all look similar.
            var chunkScore = Math.Log(Math.Min(Math.Max(lengthInU, 32), 128), 2) - 4;
            return lengthInU * chunkScore * alignmentWeight;
        }

        /// <summary>
        /// Measure the "Movement Cost" of how far a comparison has moved through a pair of documents.
        /// The distance in V is part of the movement cost, and the amount by which it exceeds the distance in U
        /// is penalized heavily, since otherwise its likely that the selected alignment will result in lots of pointless scrolling.
        /// </summary>
        /// <returns>movement cost</returns>
        static double MovementCost(double u, double v)
        {
            var leftwardDistance = Math.Abs(u);
            var rightwardDistance = Math.Abs(v);

            // Compute the amount that this document is further along than the other one.
            var excessRightwardDistance = Math.Max(1.3*rightwardDistance - leftwardDistance, 0);
            return 0.001 * rightwardDistance + 1.1 * excessRightwardDistance;
        }

        static double MovementCost(AlignedVector movementVector)
        {
            return MovementCost(movementVector.U, movementVector.V);
        }

        static double MovementCost(AlignedPosition startPosition, AlignedPosition endPosition)
        {
            return MovementCost(endPosition - startPosition);
        }

        static bool SegmentDominatesOther(AlignedSegment segment, double segmentAlignmentWeight, AlignedSegment other)
        {
            // Need to check to ensure the other segment is to the left of this one;
            // otherwise this comparison doesn't makes sense, and we need to preserve the other segment in the comparison.
            if (other.End.U >= segment.Start.U)
            {
                return false;
            }

            // If the segments overlap partially, we will need to trim the other segment
            // to its intersection with this one.
            // If the other segment is entirely comprised within the other one, we can consider
            // its entire length as overlapped.
            var intersectingStart =
                (segment.Start.U > other.End.U) ? segment.Start : segment.InterpolateToU(other.End.U);

            // Pick the scoring function to determine whether we replace the seen-so-far optimal going forward.
            // We'll keep the old one if new one doesn't offer at least an equivalent score.
            var segmentScore = SegmentScore(segment.End.U - intersectingStart.U, segmentAlignmentWeight);
            var scoreForIntersection = segmentScore;

            var movementCost = MovementCost(other.End, intersectingStart);
            // Compare heuristic "cost" of different options through the intersecting segments.
            var movingThroughStaleCost = movementCost + MovementCost(0, other.End.V - segment.End.V);
            var movingThroughNewCost = scoreForIntersection;

            // Include the score of the top of this segment below the end of the old one,
            // just to ensure the new score does, in fact, dominate AS A WHOLE the old one.
            return movingThroughNewCost - movingThroughStaleCost >= 0;
        }

        static IEnumerable<AlignedSegment> FindOptimalAlignment(IEnumerable<AlignedSegment> equalAlignedSegments)
        {
            // We are going to traverse the equal aligned segments in ascending position order, adding each one in turn,
            // and comparing it against the segments overlapping, to determine which one (or both) we want to keep
            // for our alignment.
            var enumeratedEqualAlignedSegments = new AlignedSegment[1].Concat(equalAlignedSegments).Concat(new AlignedSegment[1]).ToList();

            // Short circuit if there aren't any aligned segments.
            if (enumeratedEqualAlignedSegments.Count == 2)
            {
                return Enumerable.Empty<AlignedSegment>();
            }

            // WhereNotNull skips the two padding slots, which are still null at this point.
            var minmaxLeftPosition = enumeratedEqualAlignedSegments
                .WhereNotNull()
                .SelectMany(segment => new[] { segment.Start.LeftDocumentPosition, segment.End.LeftDocumentPosition })
                .MinAndMax();
            var minmaxRightPosition = enumeratedEqualAlignedSegments
                .WhereNotNull()
                .SelectMany(segment => new[] { segment.Start.RightDocumentPosition, segment.End.RightDocumentPosition })
                .MinAndMax();

            // Fill in origin and end points at the end of the alignment segments,
            // to ensure the alignment always has a start and end point to activate and
            // deactivate.
            var startPosition = new AlignedPosition(minmaxLeftPosition.Min, minmaxRightPosition.Min);
            // Origin and terminal are zero-length, zero-weight segments at the bounding corners of
            // all equal regions, so they add no score but give the backtrack a fixed start and
            // end.
            var originSegment = new AlignedSegment(startPosition, startPosition, 0);
            var originSegmentIndex = 0;
            var endPosition = new AlignedPosition(minmaxLeftPosition.Max, minmaxRightPosition.Max);
            var terminalSegment = new AlignedSegment(endPosition, endPosition, 0);
            var terminalAlignedSegmentIndex = enumeratedEqualAlignedSegments.Count - 1;
            enumeratedEqualAlignedSegments[originSegmentIndex] = originSegment;
            enumeratedEqualAlignedSegments[terminalAlignedSegmentIndex] = terminalSegment;
            
            // We keep track of the active set of segments, since the segments might overlap. We only
            // add and remove segments at the boundaries of the alignment, and when that happens we compare the added segment
            // against the active ones to resolve overlaps.
            var activeSegments = new List<int>();
            var testedSegments = new List<int>();

            // Set for DP solution.
            // For each alignment event index, this is the alignment cost at that index, +/- some offset.
            var bestScoreForEventInArbitraryOffset = new Dictionary<int, double>();

            // For each alignment event index, this is the alignment event that has been selected as the predecessor alignment event.
            var eventPredecessor = new Dictionary<int, int>();

            // Start with the above origin in the tested set.
            testedSegments.Add(originSegmentIndex);
            bestScoreForEventInArbitraryOffset[originSegmentIndex] = 0;
            eventPredecessor[originSegmentIndex] = originSegmentIndex;


            // The origin is excluded because its score and predecessor are already seeded; its
            // zero length means its Start and End events would otherwise both fire first.
            foreach (var alignmentEvent in AlignmentEvent.FromSegments(enumeratedEqualAlignedSegments).Ordered().Where(alignmentEvent => alignmentEvent.SegmentIndex != originSegmentIndex))
            {
                var alignedSegment = alignmentEvent.AlignedSegment;
                var alignedSegmentIndex = alignmentEvent.SegmentIndex;

                if (alignmentEvent.EventType == AlignmentEventType.Start)
                {
                    // Activate the new alignment segment.
                    var argmaxEventIndex = originSegmentIndex;
                    // The baseline for a new segment is jumping straight from the origin, so every
                    // segment has a predecessor even when no active or tested segment qualifies.
                    var argmaxScore = -MovementCost(startPosition, alignedSegment.Start);
                    foreach (var staleSegmentIndex in activeSegments)
                    {
                        var staleSegment = enumeratedEqualAlignedSegments[staleSegmentIndex];
                        var relativePosition = alignedSegment.Start - staleSegment.Start;
                        // Skip any active segments upon which this one doesn't start.
                        if ((relativePosition.U < Math.Abs(relativePosition.V))) continue;

                        // Determine the portion of this segment to which the actual
                        // segment is being added.
                        var dominatedPosition = staleSegment.InterpolateToU(alignedSegment.Start.U);
                        // Joining partway through an active segment credits only the stretch of it
                        // up to where the new segment starts, then charges the move from that
                        // point.
                        var dominatingScore = bestScoreForEventInArbitraryOffset[staleSegmentIndex]
                            + SegmentScore((dominatedPosition - staleSegment.Start).U, staleSegment.AlignmentWeight)
                            - MovementCost(dominatedPosition, alignedSegment.Start);
                        if (dominatingScore > argmaxScore)
                        {
                            argmaxEventIndex = staleSegmentIndex;
                            argmaxScore = dominatingScore;
                        }
                    }
                    // Also consider continuing from the end of each tested segment.
                    foreach (var staleSegmentIndex in testedSegments)
                    {
                        var staleSegment = enumeratedEqualAlignedSegments[staleSegmentIndex];
                        var relativePosition = alignedSegment.Start - staleSegment.Start;
                        // Skip any tested segments upon which this one doesn't start.
                        if ((relativePosition.U < Math.Abs(relativePosition.V))) continue;
                        // A tested segment has already had its full score added at its End event,
                        // so only the movement from its end is charged here.
                        var dominatingScore = bestScoreForEventInArbitraryOffset[staleSegmentIndex]
                            - MovementCost(staleSegment.End, alignedSegment.Start);
                        if (dominatingScore > argmaxScore)
                        {
                            argmaxEventIndex = staleSegmentIndex;
                            argmaxScore = dominatingScore;
                        }
                    }

                    eventPredecessor[alignedSegmentIndex] = argmaxEventIndex;
                    bestScoreForEventInArbitraryOffset[alignedSegmentIndex] = argmaxScore;
                    activeSegments.Add(alignedSegmentIndex);
                }
                else
                {
                    // Deactivate the aligned segment.
                    testedSegments = testedSegments.Where(staleSegmentIndex =>
                    {
                        return !SegmentDominatesOther(alignedSegment, alignedSegment.AlignmentWeight,
                            enumeratedEqualAlignedSegments[staleSegmentIndex]);
                    }).ToList();


                    // Prune the remaining tested segments periodically, dropping those with the lowest best score.
                    if (testedSegments.Count > 100)
                    {
                        var prunedMinBestScore = testedSegments.Min(staleSegmentIndex => bestScoreForEventInArbitraryOffset[staleSegmentIndex]);
                        testedSegments = testedSegments.Where(staleSegmentIndex => bestScoreForEventInArbitraryOffset[staleSegmentIndex] > prunedMinBestScore).ToList();
                    }

                    activeSegments.Remove(alignedSegmentIndex);

                    testedSegments.Add(alignedSegmentIndex);
                    // A segment's own score is added only when it ends, so while it is active its
                    // stored value is just the best score on reaching its start.
                    bestScoreForEventInArbitraryOffset[alignedSegmentIndex] +=
                        SegmentScore(alignedSegment.Length.U, alignedSegment.AlignmentWeight);
                }
            }

            // Recover the optimal alignment segments by reverse-traversing our "Sequence Alignment"
            // solutions
            var topNSegments = new List<int>() { terminalAlignedSegmentIndex };
            var currentEventIndex = terminalAlignedSegmentIndex;
            // This walk ends because the origin is its own predecessor, and each segment's
            // predecessor is set at that segment's Start event, which comes before the terminal's.
            while (currentEventIndex != originSegmentIndex)
            {
                currentEventIndex = eventPredecessor[currentEventIndex];
                topNSegments.Add(currentEventIndex);
            }


            // The backtrack collects segments from terminal to origin; reversing puts them in
            // ascending U for the clipping pass.
            topNSegments.Reverse();
            
            var alignmentSegments = new List<AlignedSegment>();
            foreach (var segment in topNSegments.Select(index => enumeratedEqualAlignedSegments[index]))
            {
                if (alignmentSegments.Count == 0)
                {
                    alignmentSegments.Add(segment);
                }
                else
                {
                    // Clip the current segment to ensure it doesn't overlap the last one.
                    var stalePosition = alignmentSegments.Last().End;
                    // Each kept segment is clipped so it starts no earlier in U than the previous
                    // one ends, giving a path that is monotone in U.
                    if (stalePosition.U >= segment.End.U)
                    {
                        // Entirely overlapped segment; skip it
                        continue;
                    }
                    else if (stalePosition.U <= segment.Start.U)
                    {
                        // Non-overlapped segment; add it as-is.
                        alignmentSegments.Add(segment);
                    }
                    else
                    {
                        // Clip the top of this segment to the point where it no longer overlaps
                        // with the last alignment segment.
                        alignmentSegments.Add(new AlignedSegment(segment.InterpolateToU(stalePosition.U), segment.End, segment.AlignmentWeight));
                    }
                }
            }


            // This filter also removes the zero-length origin and terminal segments and any
            // segment clipped down to nothing.
            return alignmentSegments.Where(segment => segment.Length.U > 0);
        }

        static IEnumerable<AlignedPosition> FindAlignmentPositions(AlignedSegment fullDocumentSegment, IEnumerable<AlignedSegment> alignmentSegments)
        {
            var alignmentSegmentsList = alignmentSegments.ToList();
            if (!alignmentSegmentsList.Any())
            {
                // Short circuit the algorithm if there aren't any equal-segments to align.
                return new[] { fullDocumentSegment.Start, fullDocumentSegment.End };
            }

            var alignmentSegmentsCount = alignmentSegmentsList.Count - 1;

            // From beginning to end, stitch the alignment segments together.
            var fittingSegments = new List<AlignedSegment>();

            var leftAlignedSegment = alignmentSegmentsList[0];
            for (var rightAlignedSegmentIndex = 1; rightAlignedSegmentIndex <= alignmentSegmentsCount; rightAlignedSegmentIndex++)
            {
                var rightAlignedSegment = alignmentSegmentsList[rightAlignedSegmentIndex];
                // Each pass loosens the fit: A scales the budget, and B weights V distance against
                // U. The first pass has an unlimited budget and a 1:1 ratio.
                var tryExtendParameters = new[]
                {
                    new {A=double.PositiveInfinity, B=(double)1},
                    new {A=0.44000000000000006, B=(double)1.3},
                    new {A=0.11000000000000001, B=(double)2},
                    new {A=0.033, B=(double)4}
                };
                foreach (var params_ in tryExtendParameters)
                {
                    var U = params_.A;
                    var V = params_.B;
                    var leftRightSegmentDistanceV = (rightAlignedSegment.Start - leftAlignedSegment.End).V;
                    // previousDW measures how far the V gap outruns the U gap, plus 1. A value of
                    // 0 or less means the segments already join without trimming, so this pass is
                    // skipped.
                    var previousDW = V * Math.Abs(leftRightSegmentDistanceV) - (rightAlignedSegment.Start - leftAlignedSegment.End).U + 1;
                    if (previousDW <= 0)
                    {
                        continue;
                    }
                    var DQSquared = U * previousDW;
                    // Trimming continues while budget remains. The first pair with the only gap is
                    // never trimmed, because it has no fitted left segment and nothing after the
                    // right one.
                    while (DQSquared >= 0 && previousDW > 0 && (fittingSegments.Count > 0 || rightAlignedSegmentIndex < alignmentSegmentsCount))
                    {
                        var leftSegmentLengthU = leftAlignedSegment.Length.U;
                        var leftSegmentScore = SegmentScore(leftSegmentLengthU, leftAlignedSegment.AlignmentWeight);
                        var rightSegmentLengthU = rightAlignedSegment.Length.U;
                        var rightSegmentScore = SegmentScore(rightSegmentLengthU, rightAlignedSegment.AlignmentWeight);


                        double leftScoreMultiplier;

                        // The first left segment is never trimmed, and the last right segment is
                        // never trimmed; otherwise the trim is split in proportion to score.
                        if (fittingSegments.Count == 0)
                        {
                            leftScoreMultiplier = 0;
                        }
                        else if (rightAlignedSegmentIndex == alignmentSegmentsCount)
                        {
                            leftScoreMultiplier = 1;
                        }
                        else
                        {
                            leftScoreMultiplier = leftSegmentScore / (leftSegmentScore + rightSegmentScore);
                        }

                        var rightScoreMultiplier = 1 - leftScoreMultiplier;
                        // The trim per step is capped by the remaining gap, by the budget divided
                        // by the weighted score, and by the two lengths combined.
                        var totalUSpanned = Math.Min(previousDW + 1,
                            Math.Min((DQSquared + 1) / (leftScoreMultiplier * leftSegmentScore + rightScoreMultiplier * rightSegmentScore),
                            leftSegmentLengthU + rightSegmentLengthU));

                        var segmentLeftPortionScoreU = totalUSpanned * leftScoreMultiplier;
                        var segmentRightPortionScoreU = totalUSpanned * rightScoreMultiplier;
                        // Clip extensions of the segments that would go past the end of the document.
                        if (fittingSegments.Count > 0 && segmentLeftPortionScoreU > leftSegmentLengthU)
                        {
                            segmentRightPortionScoreU *= (leftSegmentLengthU / segmentLeftPortionScoreU);
                            segmentLeftPortionScoreU = (leftSegmentLengthU);
                        }
                        if (rightAlignedSegmentIndex < alignmentSegmentsCount && segmentRightPortionScoreU > rightSegmentLengthU)
                        {
                            segmentLeftPortionScoreU *= (rightSegmentLengthU / segmentRightPortionScoreU);
                            segmentRightPortionScoreU = (rightSegmentLengthU);
                        }



                        // Stitch together the left with the right alignment segments, and update the algorithm's state accordingly
                        if (fittingSegments.Count > 0)
                        {
                            var alignedSegmentsDistanceV = rightAlignedSegment.Start.V - leftAlignedSegment.End.V;
                            leftAlignedSegment = new AlignedSegment(leftAlignedSegment.Start, leftAlignedSegment.InterpolateToU(leftAlignedSegment.End.U - segmentLeftPortionScoreU), leftAlignedSegment.AlignmentWeight);

                            // A small constant is added to each update so the algorithm does not get stuck
                            // when the segments barely move.
                            var DVOversized = rightAlignedSegment.Start.V - leftAlignedSegment.End.V - alignedSegmentsDistanceV;
                            // Each update adds the V shift the trim caused and subtracts what the
                            // trim used. The 0.000001 keeps the values changing so the loop cannot
                            // stall.
                            DQSquared += U * V * DVOversized + 0.000001 - segmentLeftPortionScoreU * leftSegmentScore;
                            previousDW += V * DVOversized + 0.000001 - segmentLeftPortionScoreU;
                            // When the left segment is worn below 0.01, the previously fitted
                            // segment is reopened and the gap to it is added back to the budget.
                            if (leftAlignedSegment.Length.U < 0.01)
                            {
                                var segmentToDiscard = fittingSegments.Last();
                                fittingSegments.RemoveAt(fittingSegments.Count - 1);
                                var segmentOverlapCost = (leftAlignedSegment.Start - segmentToDiscard.End);
                                var segmentOverlapAmount = V * Math.Abs(segmentOverlapCost.V) - segmentOverlapCost.U;
                                DQSquared += U * segmentOverlapAmount;
                                previousDW += segmentOverlapAmount;
                                leftAlignedSegment = segmentToDiscard;
                            }
                        }
                        if (rightAlignedSegmentIndex < alignmentSegmentsCount)
                        {
                            var alignedSegmentsDistanceV = rightAlignedSegment.Start.V - leftAlignedSegment.End.V;
                            rightAlignedSegment = new AlignedSegment(rightAlignedSegment.InterpolateToU(rightAlignedSegment.Start.U + segmentRightPortionScoreU), rightAlignedSegment.End, rightAlignedSegment.AlignmentWeight);
                            var DVOversized = rightAlignedSegment.Start.V - leftAlignedSegment.End.V - alignedSegmentsDistanceV;
                            DQSquared += U * V * DVOversized + 0.000001 - segmentRightPortionScoreU * rightSegmentScore;
                            previousDW += V * DVOversized + 0.000001 - segmentRightPortionScoreU;
                            // When the right segment is used up, stitching moves to the next one.
                            // This branch only runs when the index is below the last, so the
                            // incremented index stays in range.
                            if (rightAlignedSegment.Length.U < 0.01)
                            {
                                rightAlignedSegmentIndex++;
                                var nextSegment = alignmentSegmentsList[rightAlignedSegmentIndex];
                                var segmentOverlapCost = (nextSegment.Start - rightAlignedSegment.End);
                                var segmentOverlapAmount = V * Math.Abs(segmentOverlapCost.V) - segmentOverlapCost.U;
                                DQSquared += U * segmentOverlapAmount + 0.000001;
                                previousDW += segmentOverlapAmount + 0.000001;
                                rightAlignedSegment = nextSegment;
                            }
                        }
                    }
                }
                fittingSegments.Add(leftAlignedSegment);
                leftAlignedSegment = rightAlignedSegment;
            }

            fittingSegments.Add(leftAlignedSegment);

            // Discard the scraps left over from the stitching.
            var fittingSegmentsWithUnitV = fittingSegments.Where(segment => segment.Length.U > 6).ToList();

            ExecutionFlags.RunDebug(() =>
            {
                // Walks the segments from the start of the document to its end.
                var previousSegment = new AlignedSegment(fullDocumentSegment.Start, fullDocumentSegment.Start, 0);
                foreach (var segment in fittingSegmentsWithUnitV.Concat(new[] { new AlignedSegment(fullDocumentSegment.End, fullDocumentSegment.End, 0) }))
                {
                    var relativePosition = segment.Start - previousSegment.End;
                    previousSegment = segment;
                }
            });

            // Both document ends are always included, so the mapping covers the whole of both
            // documents.
            return new[] { fullDocumentSegment.Start }
                .Concat(fittingSegmentsWithUnitV.SelectMany(segment => new[] { segment.Start, segment.End }))
                .Concat(new[] { fullDocumentSegment.End });
        }

        static IEnumerable<AlignedPosition> SmoothAlignmentPoints(IEnumerable<AlignedPosition> alignmentPoints)
        {
            const double maxCornerAngleCosine = 0.97;
            const double MaxCornerRadiusPoints = 40;
            // This stack is former result set: the previously handled alignment points get moved to it after computing a better
            // version of them.
            var result = new Stack<AlignedPosition>();

            AlignedPosition penulPoint = null;
            AlignedPosition priorPoint = null;

            foreach (var currentPoint in alignmentPoints)
            {
                if (priorPoint != null && penulPoint != null)
                {
                    var laterDelta = currentPoint - priorPoint;
                    var earlierDelta = priorPoint - penulPoint;
                    // This is the cosine of the turn at priorPoint. A repeated point gives a zero
                    // length and a NaN cosine; NaN compares false, so that corner is left alone.
                    var philCos = (earlierDelta * laterDelta) / (laterDelta.Length * earlierDelta.Length);
                    if (philCos < maxCornerAngleCosine)
                    {
                        // Corner is pronounced enough, we need to smooth it out.
                        var radius = Math.Min(Math.Min(laterDelta.Length, earlierDelta.Length) * 0.25, MaxCornerRadiusPoints);
                        var offsetEarlier = priorPoint - earlierDelta * (radius / earlierDelta.Length);
                        var offsetLater = priorPoint + laterDelta * (radius / laterDelta.Length);
                        // The corner point is replaced by two points on either side, and those
                        // become the history for judging the next corner.
                        result.Pop();
                        result.Push(offsetEarlier);
                        result.Push(offsetLater);

                        penulPoint = offsetEarlier;
                        priorPoint = offsetLater;
                    }
                }

                result.Push(currentPoint);

                penulPoint = priorPoint;
                priorPoint = currentPoint;
            }

            // The stack enumerates from the most recent push, so the points come out in reverse
            // order. Two passes through this method restore the original order.
            return result;
        }

        public ScrollMap GetScrollMap()
        {
            return new ScrollMap(
                _alignmentLeftDocumentLength,
                _alignmentRightDocumentLength,
                _alignmentLeftPageStarts,
                _alignmentRightPageStarts,
                GetApproximateLeftChangeFractionRanges().Select(range => Tuple.Create(range.Start, range.End)),
                GetApproximateRightChangeFractionRanges().Select(range => Tuple.Create(range.Start, range.End)),
                _alignmentPoints.Select(alignmentPoint => Tuple.Create(alignmentPoint.LeftDocumentPosition.PositionInPoints, alignmentPoint.RightDocumentPosition.PositionInPoints)));
        }

        /// <summary>
        /// We use Alignment Events to traverse a sequence of aligned segments so that we visit them one at a time (in order
        /// to solve the sequence alignment problem via DP). In a two-dimensional "tube" made up of two documents,
        /// an alignment event represents one of the two boundary points of an alignment segment.
        /// </summary>
        sealed class AlignmentEvent : IComparable
        {
            public readonly AlignmentEventType EventType;
            public readonly int SegmentIndex;
            public readonly AlignedSegment AlignedSegment;

            public static IEnumerable<AlignmentEvent> FromSegments(IEnumerable<AlignedSegment> alignedSegments)
            {
                // Each segment yields a Start and an End event carrying the segment's index in the
                // input list; the index is what the DP dictionaries are keyed on, so the list must
                // not be reordered after events are built.
                return alignedSegments.SelectMany((segment, i) => new[] {
                    new AlignmentEvent(AlignmentEventType.Start, i, segment),
                    new AlignmentEvent(AlignmentEventType.End, i, segment)
                });
            }

            private AlignmentEvent(AlignmentEventType eventType, int segmentIndex, AlignedSegment alignedSegment)
            {
                EventType = eventType;
                SegmentIndex = segmentIndex;
                AlignedSegment = alignedSegment;
            }

            public int CompareTo(object c)
            {
                var alignmentEvent = c as AlignmentEvent;
                // Any non-AlignmentEvent compares as greater, so such an object would sort after
                // every event.
                if (alignmentEvent == null)
                    return -1;

                // An event's sort key is the U of its own boundary, so a segment's Start event
                // sorts by Start.U and its End event by End.U.
                var thisU = EventType == AlignmentEventType.Start ? AlignedSegment.Start.U : AlignedSegment.End.U;
                var otherU = alignmentEvent.EventType == AlignmentEventType.Start ? alignmentEvent.AlignedSegment.Start.U : alignmentEvent.AlignedSegment.End.U;
                // If the event types are different for events on the same position, we must order
                // Start-type events before End-type ones, otherwise the DP algorithm will get stuck.
                if (thisU == otherU)
                    return EventType.CompareTo(alignmentEvent.EventType);
                else return thisU.CompareTo(otherU);
            }
        }

    }
}
