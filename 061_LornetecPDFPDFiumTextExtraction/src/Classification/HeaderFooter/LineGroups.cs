/*
 * Splits text fragments, sorted top to bottom, into lines and then splits consecutive lines into
 * groups. Both passes stream the input once and compare each item only with the last item of the
 * current run, so order matters. A line takes a fragment when it overlaps the previous fragment
 * vertically by more than a quarter. A group takes a line when some fragment pair passes
 * FragmentsAreSimilar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFiumTextExtraction.Fragments;

namespace Lornetec.PDF.PDFiumTextExtraction.Classification.HeaderFooter
{
    internal static class LineGroups
    {
        /// <summary>
        /// Converts fragments to lines, assuming that the fragments are sorted from top to bottom.
        /// </summary>
        public static IEnumerable<Line> ToLines(IReadOnlyList<Fragment> sortedFragments)
        {
            // Empty input yields no lines; otherwise at least one line is yielded, holding at
            // least one fragment.
            if (sortedFragments.Any())
            {
                var lineFragments = new List<Fragment>
                {
                    sortedFragments[0]
                };

                foreach (var fragment in sortedFragments.Skip(1))
                {
                    // Compares with the last fragment added, not the whole line, so a line can
                    // drift downward through a chain of overlapping fragments.
                    var lineOverlapRatio = lineFragments.Last().Rectangle.VerticalOverlapRatio(fragment.Rectangle);
                    if (lineOverlapRatio > 0.25)
                    {
                        lineFragments.Add(fragment);
                    }
                    else
                    {
                        // The list is reused for the next line after it is yielded.
                        yield return new Line(lineFragments);
                        lineFragments.Clear();
                        lineFragments.Add(fragment);
                    }
                }

                yield return new Line(lineFragments);
            }
        }

        /// <summary>
        /// Groups lines that overlap horizontally, assuming the source is sorted from top to bottom.
        /// </summary>
        public static IEnumerable<LineGroup> SortedGroups(IList<Line> lines, float pageWidth)
        {
            if (lines.Any())
            {
                var currentGroup = new List<Line>
                {
                    lines.First()
                };
                foreach (var currentLine in lines.Skip(1))
                {
                    // Only adjacent lines are compared, so a group breaks at the first line with
                    // no matching fragment pair.
                    var groupsShareSimilarStyleFragment = ShareSimilarStyleFragment(currentGroup.Last(), currentLine, pageWidth);
                    if (groupsShareSimilarStyleFragment)
                    {
                        currentGroup.Add(currentLine);
                    }
                    else
                    {
                        yield return new LineGroup(currentGroup);
                        currentGroup.Clear();
                        currentGroup.Add(currentLine);
                    }
                }

                yield return new LineGroup(currentGroup);
            }
        }

        private static bool ShareSimilarStyleFragment(Line line1, Line line2, float pageWidth)
        {
            var line1FragmentsCount = line1.Fragments.Count;
            var line2FragmentsCount = line2.Fragments.Count;
            // Stops at the first similar pair, so one matching fragment is enough to join the
            // lines.
            foreach((var i, var j) in EnumerateShortestByFarthest(line1FragmentsCount, line2FragmentsCount))
            {
                if (FragmentsAreSimilar(
                    line1.Fragments[i],
                    line1.FontKeys[i],
                    line2.Fragments[j],
                    line2.FontKeys[j],
                    pageWidth
                ))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool FragmentsAreSimilar(Fragment f1, FontKey f1FontKey, Fragment f2, FontKey f2FontKey, float pageWidth)
        {
            // Each test returns early, so the costlier geometric checks run only for fragments
            // with similar fonts.
            var fontKeysAreSimilar = f2FontKey.IsSimilarTo(f1FontKey);
            if (!fontKeysAreSimilar)
            {
                return false;
            }

            var alignment1 = FragmentPosition.WholePageWidth(f1, pageWidth);
            var alignment2 = FragmentPosition.WholePageWidth(f2, pageWidth);
            var haveConsistentAlignment = alignment2 == alignment1;
            if (!haveConsistentAlignment)
            {
                return false;
            }

            // The overlap ratio must be at least 0.8, so fragments whose horizontal extents mostly
            // coincide pass.
            var horizontallyOverlaps = f2.Rectangle.HorizontalOverlapRatio(f1.Rectangle) >= 0.8;
            if (!horizontallyOverlaps)
            {
                return false;
            }

            var maxHeight = Math.Max(f1.Rectangle.Height, f2.Rectangle.Height);
            // With heights 10 and 12 the limit is 12, so a gap of 5 passes and a gap of 12 fails;
            // a negative distance always passes.
            var verticalDistance = f2.Rectangle.Top - f1.Rectangle.Bottom;
            var verticallyClose = verticalDistance < maxHeight;
            return verticallyClose;
        }

        /// <summary>
        /// Pairs indices by sliding the shorter line across the longer one at every offset. For
        /// n=4, m=2 it yields (0,0),(1,1),(1,0),(2,1),(2,0),(3,1), which is (n-m+1)*m pairs.
        /// </summary>
        private static IEnumerable<(int, int)> EnumerateShortestByFarthest(int n, int m)
        {
            if (n == m)
            {
                // Equal counts pair index with index only, so no shifted alignment is tried.
                for (var i = 0; i < n; i++)
                {
                    yield return (i, i);
                }
            }
            else if (n > m)
            {
                for (var i = 0; i <= n - m; i++)
                {
                    for (var j = 0; j < m; j++)
                    {
                        yield return (i + j, j);
                    }
                }
            }
            else // n < m
            {
                // Mirrors the branch above with the roles swapped, so the first index always
                // belongs to the shorter first line.
                for (var i = 0; i <= m - n; i++)
                {
                    for (var j = 0; j < n; j++)
                    {
                        yield return (j, j + i);
                    }
                }
            }

        }
    }
}
