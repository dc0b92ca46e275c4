/*
 * Cuts unrotated text lines into separate line buckets wherever a vertical obstacle crosses them.
 * Obstacles are sorted by X once, and each line then takes the obstacles inside its horizontal
 * bounds and is split against them from left to right. For each split, the left piece is yielded
 * and the remainder is carried on to the next obstacle. SplitLineBucket hands that remainder back
 * through its ref parameter and sets it to null when nothing is left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.PDFium;
using Lornetec.PDF.PDFiumTextExtraction.Fragments;
using Lornetec.PDF.PDFiumTextExtraction.Obstacles;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.PDFiumTextExtraction.ParagraphBuckets
{
    public static class LineBucketSplitter
    {
        public static IEnumerable<LineBucket> SplitLineBuckets(
            IList<LineBucket> lineBuckets,
            IReadOnlyList<VerticalObstacle> verticalObstacles)
        {
            // With no obstacles, the input list itself is returned.
            return verticalObstacles.Count == 0
                ? lineBuckets
                : SplitLineBucketsInternal(lineBuckets, verticalObstacles);
        }

        private static IEnumerable<LineBucket> SplitLineBucketsInternal(
            IList<LineBucket> lineBuckets,
            IEnumerable<VerticalObstacle> verticalObstacles)
        {
            // The X order is needed both for the binary searches in FindObstaclesWithinBounds and
            // so that splits run left to right.
            VerticalObstacle[] obstacles = verticalObstacles.OrderBy(obstacle => obstacle.X).ToArray();

            for (var lineIndex = 0; lineIndex < lineBuckets.Count; ++lineIndex)
            {
                LineBucket lineBucket = lineBuckets[lineIndex];

                if (lineBucket.RotationGroup != 0)
                {
                    yield return lineBucket;
                    continue;
                }

                foreach (VerticalObstacle obstacle in FindObstaclesWithinBounds(lineBucket, obstacles))
                {
                    // The search range can include obstacles lying exactly on an edge, and the
                    // remainder narrows after each split, so obstacles at or outside the current
                    // piece's edges are skipped.
                    if (obstacle.X <= lineBucket.Bounds.Left || lineBucket.Bounds.Right <= obstacle.X)
                    {
                        continue;
                    }

                    LineBucket? split = SplitLineBucket(ref lineBucket, obstacle);
                    if (split != null)
                    {
                        yield return split;
                    }

                    // A null remainder means all remaining text went into the left piece, so no
                    // later obstacle can apply.
                    if (lineBucket == null)
                    {
                        break;
                    }
                }

                if (lineBucket != null)
                {
                    yield return lineBucket;
                }
            }
        }

        /// <summary>
        /// Probes the sorted array with obstacles placed at the line's left and right X. On a miss,
        /// the complement of the result gives the first obstacle past Left, or one before that for
        /// the last obstacle before Right. For example, X = 10, 50, 90 with bounds 20..80 gives
        /// left 1 and right 2 - 1 = 1, so the count is 1 and covers only 50.
        /// </summary>
        private static ArraySegment<VerticalObstacle> FindObstaclesWithinBounds(LineBucket lineBucket, VerticalObstacle[] obstacles)
        {
            var leftSearch = new VerticalObstacle(lineBucket.Bounds.Left, 0, 1);
            var leftObstacleIndex = Array.BinarySearch(obstacles, leftSearch);

            var rightSearch = new VerticalObstacle(lineBucket.Bounds.Right, 0, 1);
            var rightObstacleIndex = Array.BinarySearch(obstacles, rightSearch);

            if (leftObstacleIndex < 0)
            {
                leftObstacleIndex = ~leftObstacleIndex;
            }

            if (rightObstacleIndex < 0)
            {
                rightObstacleIndex = ~rightObstacleIndex - 1;
            }

            var count = rightObstacleIndex - leftObstacleIndex + 1;
            return new ArraySegment<VerticalObstacle>(obstacles, leftObstacleIndex, count);
        }

        private static LineBucket? SplitLineBucket(ref LineBucket lineBucket, VerticalObstacle obstacle)
        {
            (_, float top, _, float bottom) = lineBucket.Bounds;

            // An obstacle whose Y span does not overlap the line's bottom-to-top range leaves the
            // line whole.
            if (obstacle.EndY <= bottom || top <= obstacle.StartY)
            {
                return null;
            }

            var fragments = lineBucket.LineFragments.OrderBy(frag => frag.Rectangle.Left).ToList();
            (Fragment fragment, var fragIndex) = fragments.SelectWithIndex().FirstOrDefault(p => p.Item1.Rectangle.Right > obstacle.X);
            // When the first fragment reaching past X starts to the right of X, X falls in a gap
            // between fragments, and the line splits at that fragment boundary without cutting any
            // characters.
            if (fragment.Rectangle.Left > obstacle.X)
            {
                Assert.That(fragIndex > 0, "fragIndex > 0");
                Assert.That(lineBucket.LineFragments.Count > 1, "lineBucket.LineFragments.Count > 1");

                lineBucket = new LineBucket(fragments.Skip(fragIndex).ToReadOnlyCollection());
                return new LineBucket(fragments.Take(fragIndex).ToReadOnlyCollection());
            }

            List<PDFiumDocument.TextCharacter> left = [];
            List<PDFiumDocument.TextCharacter> right = [];

            // Characters lying wholly on one side go into that half, and whitespace straddling X
            // is dropped. A non-whitespace character straddling X aborts the split and leaves
            // lineBucket unchanged.
            foreach (PDFiumDocument.TextCharacter textCharacter in fragment.TextCharacters)
            {
                if (textCharacter.Rectangle.Right <= obstacle.X)
                {
                    left.Add(textCharacter);
                }
                else if (textCharacter.Rectangle.Left >= obstacle.X)
                {
                    right.Add(textCharacter);
                }
                else if (!textCharacter.IsWhitespace())
                {
                    return null;
                }
            }

            if (left.Count == 0 && right.Count == 0)
            {
                return null;
            }

            List<Fragment> restFragments = [];

            if (right.Count > 0)
            {
                restFragments.Add(new Fragment(right[0].Index, right));
            }

            if (fragments.Count > fragIndex + 1)
            {
                restFragments.AddRange(fragments.Skip(fragIndex + 1));
            }

            // The remainder is the right part of the cut fragment plus every later fragment, or
            // null if there are none.
            lineBucket = restFragments.Any() ? new LineBucket(restFragments.ToReadOnlyCollection()) : null;

            // The returned piece is every earlier fragment plus the left part of the cut fragment.
            List<Fragment> splitFragments = fragIndex > 0 ? fragments.Take(fragIndex).ToList() : new();
            if (left.Count > 0)
            {
                splitFragments.Add(new Fragment(left[0].Index, left));
            }

            return splitFragments.Any() ? new LineBucket(splitFragments.ToReadOnlyCollection()) : null;
        }
    }
}
