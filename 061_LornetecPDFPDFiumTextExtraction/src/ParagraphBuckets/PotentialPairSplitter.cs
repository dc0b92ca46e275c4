/*
 * Removes candidate line pairs from the dictionary when a horizontal obstacle lies between the two
 * lines and cuts across their text. A sweep over Y positions first gathers, for each unrotated
 * pair, the obstacles whose Y falls inside the vertical span between its lines. Only those
 * obstacles are then tested with TextSplitsPair, and a pair is removed once any of them splits it.
 * The dictionary passed in is edited in place, and obstacles are referred to by their index in the
 * given list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.PDFiumTextExtraction.Obstacles;
using Lornetec.Utilities.NetStandard.Collections;

namespace Lornetec.PDF.PDFiumTextExtraction.ParagraphBuckets
{
    public static class PotentialPairSplitter
    {
        public static void RemovePairsSplitByHorizontalObstacles(Dictionary<int, (ExtendedLineBucket start, ExtendedLineBucket end)> potentialPairs,
            IList<HorizontalObstacle> horizontalObstacles)
        {
            // With no obstacles nothing can split a pair, so the sweep is skipped.
            if (!horizontalObstacles.Any()) return;

            var removeOpenIntervals = BuildRemoveOpenIntervals(potentialPairs, horizontalObstacles);
            foreach (var openIntervals in removeOpenIntervals)
            {
                // Keys of removeOpenIntervals are pair keys, so this lookup finds the pair.
                // Removal edits potentialPairs, not the dictionary being looped over, so the loop
                // is not disturbed.
                var (start, end) = potentialPairs[(int) openIntervals.Key];
                if (openIntervals.Value.Select(horizontalObstacleIdx => horizontalObstacles[horizontalObstacleIdx])
                    .Any(obstacle => TextSplitsPair(start, end, obstacle)))
                {
                    potentialPairs.Remove(openIntervals.Key);
                }
            }
        }
        
        /// <summary>
        /// Maps each pair key to the indices of obstacles met while that pair's interval was open.
        /// OrderBy is stable and obstacle nodes are generated first, so they win ties in Position:
        /// an obstacle exactly at a pair's start Y is seen before the pair opens and is ignored,
        /// while one exactly at its end Y is seen before the pair closes and is counted.
        /// </summary>
        private static DefaultDictionary<int, List<int>> BuildRemoveOpenIntervals(Dictionary<int, (ExtendedLineBucket start, ExtendedLineBucket end)> potentialPairs, IEnumerable<HorizontalObstacle> horizontalObstacles)
        {
            DefaultDictionary<int, List<int>> removeOpenIntervals = new();
            HashSet<int> openIntervals = new();

            foreach (var sweepLineNode in GetSweepLineNodes(potentialPairs, horizontalObstacles)
                         .OrderBy(node => node.Position)
                         .ToList())
            {
                switch (sweepLineNode.Type)
                {
                    case SweepLineNodeType.StartOpen:
                        openIntervals.Add(sweepLineNode.Index); break;
                    case SweepLineNodeType.EndOpen:
                        openIntervals.Remove(sweepLineNode.Index); break;
                    case SweepLineNodeType.HorizontalObstacle:
                        // Every pair open at this Y records the obstacle's index, and a pair that
                        // never meets an obstacle gets no entry.
                        foreach (var openIntervalIdx in openIntervals)
                        {
                            removeOpenIntervals[openIntervalIdx].Add(sweepLineNode.Index);
                        }
                        break;
                    default:
                        throw new ArgumentException("impossible!");
                }
            }
            return removeOpenIntervals;
        }

        private static IEnumerable<SweepLineNode> GetSweepLineNodes(Dictionary<int, (ExtendedLineBucket start, ExtendedLineBucket end)> potentialPairs, IEnumerable<HorizontalObstacle> horizontalObstacles)
        {
            // The counter starts at -1 and is raised before each yield, so indices run from 0 to
            // n-1 in list order and match the indexing into horizontalObstacles in the caller.
            var obstacleIdx = -1;
            foreach (var horizontalObstacle in horizontalObstacles)
            {
                obstacleIdx++;
                yield return new SweepLineNode(obstacleIdx, horizontalObstacle.Y, SweepLineNodeType.HorizontalObstacle);
            }

            foreach (var potentialPair in potentialPairs)
            {
                var (start, end) = potentialPair.Value;
                // A pair whose start line is in a non-zero rotation group gets no nodes, so it is
                // never removed here.
                if (start.RotationGroup != 0) continue;

                // The interval runs from 2 below the start line's Bottom to 2 above the end line's
                // Top, so Bottom 100 and Top 120 give 98 to 122. When Top is 4 or more below
                // Bottom, as with Bottom 100 and Top 96 giving 98 to 98, the pair is skipped.
                var startY = start.Bounds.Bottom - 2;
                var endY = end.Bounds.Top + 2;
                if (startY >= endY) continue;

                yield return new SweepLineNode(potentialPair.Key, startY, SweepLineNodeType.StartOpen);
                yield return new SweepLineNode(potentialPair.Key, endY, SweepLineNodeType.EndOpen);
            }
        }
        
        private static bool TextSplitsPair(ExtendedLineBucket start, ExtendedLineBucket end, HorizontalObstacle obstacle)
        {
            var (left1, bottom1, right1, _) = start.Bounds;
            var (left2, _, right2, _) = end.Bounds;
            // In this case the obstacle covers the whole horizontal overlap of both lines. For
            // lines at 10..100 and 20..90, an obstacle at 15..95 splits them.
            if (obstacle.StartX < Math.Max(left2, left1) && obstacle.EndX > Math.Min(right2, right1))
            {
                // if the obstacle is contained by both CommonBounds, it "splits" them
                return true;
            }
            // Item2 of the first common font key is divided by 10 here and by 10 again below. An
            // Item2 of 120 therefore lets the obstacle sit up to 1.2 past bottom1 and still not
            // split the pair.
            var commonFontSize = start.CommonFontKeys[0].Item2 / 10.0f;
            if (obstacle.Y < bottom1 + commonFontSize / 10.0f)
            {
                // if the obstacle is above the point where 2 probably merges, it doesn't split them
                return false;
            }

            // This holds the narrower of the two widths. The obstacle splits the pair only if its
            // horizontal overlap with each line exceeds 10% of that width: widths 90 and 70 give
            // 7, so overlaps of 30 and 10 split the pair while 30 and 5 do not.
            var mostWideBounds = Math.Min(start.Bounds.Width, end.Bounds.Width);
            var overlap1 = Math.Min(right1, obstacle.EndX) - Math.Max(left1, obstacle.StartX);
            var overlap2 = Math.Min(right2, obstacle.EndX) - Math.Max(left2, obstacle.StartX);

            return Math.Min(overlap1, overlap2) > 0.10 * mostWideBounds;
        }
    }
}
