/*
 * Finds large empty rectangles among a set of obstacle rectangles by best-first branch and bound,
 * and uses them to pick whitespace regions and column gutters on a page. GreedyCover keeps a
 * priority queue of Node values, each holding a candidate region, the obstacles inside it and a
 * restriction rectangle. It pops the top node, splits it around one obstacle into up to four
 * sub-regions, and yields a region once no obstacle remains in it. Each yielded rectangle goes
 * into a list that later-popped nodes fold in as new obstacles, so later results do not intersect
 * earlier ones. WhitespaceCover scores by area, while IdentifyGutters takes candidates scored by
 * PageRelativeAreaScore and filters them through IsGutter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.Common.Primitives;
using Lornetec.Utilities.NetStandard.Algorithms;
using Lornetec.Utilities.NetStandard.DataStructures;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;

namespace Lornetec.PDF.PDFiumTextExtraction
{
    public static class RectangleCover
    {
        /// <summary>
        /// Used only to warn when GreedyCover abandons a search that grew too large.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(typeof (RectangleCover));

        /// <summary>
        /// One search state: a candidate region, the obstacles still inside it, and a restriction
        /// rectangle that limits which sub-regions its children may produce.
        /// </summary>
        private struct Node : IComparable<Node>
        {
            public readonly double MaximumCompleteSolutionScore; // Score of the best complete solution below this node.

            /// <summary>
            /// The candidate region itself: it is scored, a pivot is chosen inside it, and
            /// GreedyCover yields it once Obstacles is empty.
            /// </summary>
            public readonly Rectangle Responsibility;

            /// <summary>
            /// Obstacles intersecting the region, plus earlier results added by AddObstacle; each
            /// child gets its own filtered copy, so edits do not reach the parent.
            /// </summary>
            public readonly List<Rectangle> Obstacles;
            /// <summary>
            /// How many of GreedyCover's yielded rectangles this node has already checked; children
            /// start from the parent's count.
            /// </summary>
            public int NextObstacle { get; private set; }

            /// <summary>
            /// Restriction rectangle, passed as the responsibility argument when partitioning; at
            /// the root it equals the region.
            /// </summary>
            private readonly Rectangle bounds;

            /// <summary>
            /// The responsibility argument becomes the region and the bounds argument becomes the
            /// restriction, matching how ChildrenWithScoresLargerThan calls it.
            /// </summary>
            private Node(int nextObstacle, double maximumCompleteSolutionScore, Rectangle responsibility, List<Rectangle> obstacles, Rectangle bounds)
            {
                NextObstacle = nextObstacle;
                MaximumCompleteSolutionScore = maximumCompleteSolutionScore;
                this.Responsibility = responsibility;
                this.bounds = bounds;
                Obstacles = obstacles;
            }

            public int CompareTo(Node other)
            {
                return MaximumCompleteSolutionScore.CompareTo(other.MaximumCompleteSolutionScore);
            }

            /// <summary>
            /// GreedyCover always passes null bounds, so the search region becomes the bounding
            /// rectangle of all obstacles.
            /// </summary>
            public static Node Root(Rectangle bounds, Func<Rectangle, double> score, IEnumerable<Rectangle> unfilteredObstacles)
            {
                List<Rectangle> obstacles = (bounds == null
                    ? unfilteredObstacles
                    : unfilteredObstacles.Where(bounds.Intersects)).ToList();

                if (bounds == null)
                {
                    if (obstacles.Count == 0)
                    {
                        // With nothing to cover, a score of negative infinity makes GreedyCover's
                        // threshold check end the search at once.
                        return new Node(0, double.NegativeInfinity, Rectangle.FromEdges(0, 0, 0, 0), obstacles, Rectangle.FromEdges(0, 0, 0, 0));
                    }
                    bounds = Rectangle.BoundingRectangle(obstacles);
                }
                return new Node(0, score(bounds), bounds, obstacles, bounds);
            }

            private Rectangle ChoosePivotObstacle()
            {
                Assert.That(Obstacles.Count > 0);
                double minimumCost = double.PositiveInfinity;
                Rectangle pivotObstacle = null;
                foreach (Rectangle obstacle in Obstacles)
                {
                    // Sums the squared gaps between the obstacle and each region edge, weighting
                    // vertical gaps ten times more, so the obstacle that best fills the region
                    // wins. Example: width 100, height 50, gaps top 5, bottom 0, left 10, right 20
                    // give 10*100*25 + 50*(100+400) = 50000.
                    double cost = 10 * Responsibility.Width * (
                            (Math.Max(obstacle.Top - Responsibility.Top, 0)).Square()
                                + (Math.Max(Responsibility.Bottom - obstacle.Bottom, 0)).Square())
                                + Responsibility.Height * (
                                    (Math.Max(obstacle.Left - Responsibility.Left, 0)).Square()
                                        + (Math.Max(Responsibility.Right - obstacle.Right, 0)).Square());
                    if (cost < minimumCost)
                    {
                        minimumCost = cost;
                        pivotObstacle = obstacle;
                    }
                }
                return pivotObstacle.AssertNotNull();
            }

            /// <summary>
            /// Splits the region into strips left, right, above and below the pivot. The above and
            /// below strips get a restriction narrowed to the pivot's horizontal span, and a strip
            /// is skipped when region and restriction together leave no room on that side.
            /// </summary>
            private static IEnumerable<ChildResponsibility> PartitionIntoChildResponsiblities(Rectangle bounds, Rectangle responsibility, Rectangle pivotObstacle)
            {
                Assert.That(bounds.Intersects(pivotObstacle));
                // The 0.0001 margin keeps each strip just outside the pivot, so the pivot drops
                // out of the child's filtered obstacles.
                double left = pivotObstacle.Left - 0.0001;
                double right = pivotObstacle.Right + 0.0001;
                double top = pivotObstacle.Top - 0.0001;
                double bottom = pivotObstacle.Bottom + 0.0001;
                if (Math.Max(bounds.Left, responsibility.Left) < left)
                {
                    yield return new ChildResponsibility
                    {
                        Bounds = Rectangle.FromEdges(bounds.Left, left, bounds.Top, bounds.Bottom),
                        Responsibility = responsibility
                    };
                }
                if (Math.Min(bounds.Right, responsibility.Right) > right)
                {
                    yield return new ChildResponsibility
                    {
                        Bounds = Rectangle.FromEdges(right, bounds.Right, bounds.Top, bounds.Bottom),
                        Responsibility = responsibility
                    };
                }
                if (Math.Max(bounds.Top, responsibility.Top) < top)
                {
                    yield return new ChildResponsibility
                    {
                        Bounds = Rectangle.FromEdges(bounds.Left, bounds.Right, bounds.Top, top),
                        Responsibility = Rectangle.FromEdges(pivotObstacle.Left, pivotObstacle.Right, responsibility.Top, responsibility.Bottom)
                    };
                }
                if (Math.Min(bounds.Bottom, responsibility.Bottom) > bottom)
                {
                    yield return new ChildResponsibility
                    {
                        Bounds = Rectangle.FromEdges(bounds.Left, bounds.Right, bottom, bounds.Bottom),
                        Responsibility = Rectangle.FromEdges(pivotObstacle.Left, pivotObstacle.Right, responsibility.Top, responsibility.Bottom)
                    };
                }
            }

            public IEnumerable<Node> ChildrenWithScoresLargerThan(Func<Rectangle, double> score, double minimumScoreThreshold)
            {
                // The score is an upper bound for all sub-regions, since both scoring functions
                // here never grow when a rectangle shrinks, so a node already under the threshold
                // can produce nothing useful.
                if (MaximumCompleteSolutionScore < minimumScoreThreshold)
                {
                    yield break;
                }
                // Arguments cross over deliberately: the region goes in as bounds and the
                // restriction as responsibility.
                foreach (var childResponsibility in PartitionIntoChildResponsiblities(Responsibility, bounds, ChoosePivotObstacle()))
                {
                    var childBounds = childResponsibility.Bounds;
                    var childResponsibilityRectangle = childResponsibility.Responsibility;
                    double childScore = score(childBounds);
                    // Children whose strip cannot beat the threshold are pruned before entering
                    // the queue.
                    if (childScore <= minimumScoreThreshold)
                    {
                        continue;
                    }
                    yield return new Node(
                        NextObstacle, 
                        childScore, 
                        childBounds, 
                        Obstacles.Where(childBounds.Intersects).ToList(),
                        childResponsibilityRectangle
                        );
                }
            }

            /// <summary>
            /// Called by GreedyCover in order over its result list. NextObstacle advances even when
            /// the rectangle misses the region, so each result is checked once.
            /// </summary>
            public void AddObstacle(Rectangle obstacle)
            {
                if (obstacle.Intersects(Responsibility))
                {
                    Obstacles.Add(obstacle);
                }
                NextObstacle++;
            }
            private struct ChildResponsibility
            {
                public Rectangle Bounds;
                public Rectangle Responsibility;
            }
        }

        public static IEnumerable<Rectangle> WhitespaceCover(Rectangle pageBounds, IEnumerable<Rectangle> obstacles)
        {
            // Minimum area is a square of 5% of the page side. Example: a 600 by 800 page gives
            // 480000 * 0.0025 = 1200.
            double minimumArea = pageBounds.Area * 0.05 * 0.05;
            return GreedyCover(obstacles, rectangle => rectangle.Area, minimumArea);
        }

        public static IEnumerable<Rectangle> IdentifyGutterCandidates(Rectangle pageBounds, IEnumerable<Rectangle> obstacles)
        {
            Func<Rectangle, double> score = PageRelativeAreaScore(pageBounds);

            // The threshold is the score of a rectangle one tenth of the page in each direction,
            // so weaker candidates are never produced.
            var searchBounds = Rectangle.FromEdges(0, pageBounds.Width / 10f, 0, pageBounds.Height / 10f);
            double minimumScoreThreshold = score(searchBounds);

            return GreedyCover(obstacles, score, minimumScoreThreshold);
        }

        private static Func<Rectangle, double> PageRelativeAreaScore(Rectangle rectangle)
        {
            // Candidate sizes are scaled by this ratio, so the limits below are in the same units
            // for every page size.
            double relativeSize = TextExtractionUtilities.A4PageSizeRatio(rectangle.Size);
            return gutterCandidate =>
            {
                double relativeHeight = gutterCandidate.Height * relativeSize;
                double relativeWidth = gutterCandidate.Width * relativeSize;
                const double minimumHeight = 20;
                const double minimumWidth = 4;
                if (relativeHeight < minimumHeight || relativeWidth < minimumWidth)
                {
                    // A zero score falls below the positive thresholds IdentifyGutterCandidates
                    // uses, so such candidates are pruned.
                    return 0;
                }
                const double logWidthAdjustment = 32;
                // Height counts linearly but width only logarithmically, favouring tall narrow
                // gaps. Example: height 100 and width 4 score 100*(ln 36 + 2) ≈ 558, while width
                // 10 scores only ≈ 574.
                return relativeHeight * (Math.Log(relativeWidth + logWidthAdjustment) + 2);
            };
        }

        public static IReadOnlyList<Rectangle> IdentifyGutters(Rectangle pageBounds, IEnumerable<Rectangle> obstacles)
        {
            // Used as the height of one text line when IsGutter counts how many lines sit beside a
            // candidate.
            float nearIntervalSize = pageBounds.Height / 30;
            double pageRelativeSize = TextExtractionUtilities.A4PageSizeRatio(pageBounds.Size);

            var gutters = new List<Rectangle>();
            // Sorting by Top is the order IsGutter's BinarySearchForRange searches.
            List<Rectangle> sortedObstacles = obstacles.OrderBy(obstacle => obstacle.Top).ToList();
            if (sortedObstacles.Count == 0)
            {
                return gutters;
            }

            Rectangle bounds = Rectangle.BoundingRectangle(sortedObstacles);

            // Candidates arrive best first, so earlier, stronger gutters constrain later ones in
            // IsGutter. At most 60 are examined and 30 accepted, and Take stops the lazy search
            // early.
            foreach (
                Rectangle gutterCandidate in
                    IdentifyGutterCandidates(pageBounds, sortedObstacles).Take(60).AssertAllNotNull())
            {
                if (IsGutter(gutterCandidate, gutters, bounds, sortedObstacles, pageRelativeSize, nearIntervalSize))
                {
                    gutters.Add(gutterCandidate);
                    if (gutters.Count == 30)
                    {
                        break;
                    }
                }
            }
            return gutters;
        }

        private static bool IsGutter(Rectangle gutterCandidate, IReadOnlyList<Rectangle> gutters, Rectangle bounds, IReadOnlyList<Rectangle> obstacles, double pageRelativeSize, double nearInterval)
        {
            // Converts 32 page-relative units back into page units, so the padding is the same
            // share of the page at any size.
            double nearIntervalPadding = 32 / pageRelativeSize;

            // a closed container is taller than it is wide.
            if (gutterCandidate.Height < 3 * gutterCandidate.Width)
            {
                return false;
            }
            // the container must be within the bounds of the obstacles.
            bool nearRightInsideBounds = bounds.Right - gutterCandidate.Right < nearIntervalPadding;
            // A negative distance also counts as near, so candidates reaching past the obstacles'
            // bounds are rejected too.
            bool nearLeftInsideBounds = gutterCandidate.Left - bounds.Left < nearIntervalPadding;
            if (nearRightInsideBounds || nearLeftInsideBounds)
            {
                return false;
            }
            foreach (Rectangle gutter in gutters)
            {
                const double minimumOverlapFraction = 0.6;
                // Candidates running alongside an accepted gutter for more than 60% of their
                // height must keep at least the padding away from it.
                double verticalOverlap = Math.Min(gutter.Bottom, gutterCandidate.Bottom) - Math.Max(gutter.Top, gutterCandidate.Top);
                if (verticalOverlap > minimumOverlapFraction * gutterCandidate.Height)
                {
                    // no getting closer to allowed gutters.
                    if (Math.Abs(gutter.Left - gutterCandidate.Right) < nearIntervalPadding ||
                        Math.Abs(gutter.Right - gutterCandidate.Left) < nearIntervalPadding)
                    {
                        return false;
                    }
                }
            }

            int numberOfLinesMirroringOnLeft = 0;    
            int numberOfLinesMirroringOnRight = 0;

            int numberOfLinesOnLeft = 0;
            double totalExpOfLeftMirroring = 0;

            int numberOfLinesOnRight = 0;
            double totalExpOfRightMirroring = 0;

            // Selects obstacles lying wholly within the candidate's vertical span.
            IEnumerable<Rectangle> nearlyMirroringLines = obstacles.BinarySearchForRange(
                    obstacle => (obstacle.Top < gutterCandidate.Top) ? -1
                    : (obstacle.Bottom > gutterCandidate.Bottom) ? +1
                    : 0);

            foreach (Rectangle mirroringLine in nearlyMirroringLines)
            {
                // The right side uses half the padding, so lines must start closer to the
                // candidate's right edge than they may end from its left edge.
                bool toTheLeftOfCandidate = Math.Abs(gutterCandidate.Left - mirroringLine.Right) < nearIntervalPadding;
                bool toTheRightOfCandidate = Math.Abs(gutterCandidate.Right - mirroringLine.Left) < nearIntervalPadding/2;
                if (toTheLeftOfCandidate)
                {
                    // Tall obstacles count as several lines. Example: with a line height of 28, an
                    // obstacle 60 high adds ceil(2.14) = 3.
                    numberOfLinesMirroringOnLeft += (int)Math.Ceiling(mirroringLine.Height / nearInterval);
                }
                else if (toTheRightOfCandidate)
                {
                    numberOfLinesMirroringOnRight += (int)Math.Ceiling(mirroringLine.Height / nearInterval);
                }

                if (mirroringLine.Left < gutterCandidate.Left)
                {
                    numberOfLinesOnLeft++;
                    double horizontalDistanceToCandidateLineHorizontally = gutterCandidate.Left - mirroringLine.Left;
                    // Each line adds e raised to how far its left edge reaches past the
                    // candidate's left edge; the right side does the same.
                    totalExpOfLeftMirroring += Math.Exp(horizontalDistanceToCandidateLineHorizontally);
                }
                if (mirroringLine.Right > gutterCandidate.Right)
                {
                    numberOfLinesOnRight++;
                    double horizontalDistanceToLineFromCandidate = mirroringLine.Right - gutterCandidate.Right;
                    totalExpOfRightMirroring += Math.Exp(horizontalDistanceToLineFromCandidate);
                }
            }
            // Both sides need text beside the gap and text aligned against it.
            if (numberOfLinesOnLeft == 0 || numberOfLinesOnRight == 0 || numberOfLinesMirroringOnLeft == 0 || numberOfLinesMirroringOnRight == 0)
            {
                return false;
            }

            // At least eight aligned lines in total are required, counting both sides.
            if (numberOfLinesMirroringOnLeft + numberOfLinesMirroringOnRight < 8)
            {
                return false;
            }

            // Because e grows fast, each mean is dominated by the farthest line, so this passes
            // once some line reaches about the padding plus ln of the line count. Example: padding
            // 32, distances 10, 10, 10, 40 give a mean near e^38.6, which passes.
            if ((totalExpOfLeftMirroring / numberOfLinesOnLeft) < Math.Exp(nearIntervalPadding) ||
                (totalExpOfRightMirroring / numberOfLinesOnRight) < Math.Exp(nearIntervalPadding))
            {
                return false;
            }
            return true;
        }

        private static IEnumerable<Rectangle> GreedyCover(IEnumerable<Rectangle> obstacles, Func<Rectangle, double> score, double minimumScoreThreshold)
        {
            var queue = new PriorityQueue<Node>();
            // The root covers the obstacles' bounding rectangle; if even its score misses the
            // threshold, nothing is produced.
            queue.Add(Node.Root(null, score, obstacles));
            if (queue.PeekMax().MaximumCompleteSolutionScore < minimumScoreThreshold)
            {
                yield break;
            }
            // Shared result list. Nodes created before a result existed catch up on it when
            // popped, through NextObstacle.
            var addedRectangles = new List<Rectangle>();
            while (queue.Count > 0)
            {
                // The search stops with a warning once the queue exceeds 10000 nodes; results
                // already yielded stand.
                if (queue.Count > 10000)
                {
                    logger.Warn("Branch complexity higher than we expect, GreedyCover will break.");
                    yield break;
                }
                Node node = queue.PopMax();
                // Folds in every result yielded since this node was created, so an overlapping
                // region is split further rather than yielded.
                while (node.NextObstacle < addedRectangles.Count)
                {
                    node.AddObstacle(addedRectangles[node.NextObstacle]);
                }
                // The first obstacle-free node popped has the highest score left, so results come
                // out in descending score order.
                if (node.Obstacles.Count == 0)
                {
                    {
                        yield return node.Responsibility;
                        addedRectangles.Add(node.Responsibility);
                    }
                    continue;
                }
                foreach (Node newNode in node.ChildrenWithScoresLargerThan(score, minimumScoreThreshold))
                {
                    queue.Add(newNode);
                }
            }
        }
    }
}
