/*
 * Builds layout structure in two streamed passes. First, fragments already in reading order are
 * split into lines by vertical overlap. Then consecutive lines are merged into line groups when
 * some aligned pair of their fragments agrees in font, page alignment, horizontal extent and
 * spacing. Each pass compares only against the last item of the group being built, so the result
 * depends on input order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFiumTextExtraction.Fragments;

namespace Lornetec.PDF.PDFiumTextExtraction.Classification.HeaderFooter
{
    internal static class FragmentGrouper
    {
        public static IEnumerable<Line> GroupIntoLines(IReadOnlyList<Fragment> sortedFragments)
        {
            // Prerequisite: fragments are in correct reading order

            if (!sortedFragments.Any())
            {
                // An empty list yields no lines.
                yield break;
            }

            var currentLine = new List<Fragment> { sortedFragments[0] };

            foreach (Fragment frag in sortedFragments.Skip(1))
            {
                // Overlap is tested against the last fragment added, not against the whole line,
                // so a line can drift as fragments chain on.
                if (currentLine.Last().Rectangle.VerticalOverlapRatio(frag.Rectangle) > 0.25)
                {
                    // Overlapping, so add it to the current line
                    currentLine.Add(frag);
                    continue;
                }

                // Completely new line group, yield the current one
                // and start a new line group for the current fragment.
                yield return new Line(currentLine);

                currentLine.Clear();
                currentLine.Add(frag);
            }

            // The final line is emitted after the loop, so non-empty input gives at least one
            // line.
            yield return new Line(currentLine);
        }

        public static IEnumerable<LineGroup> GroupIntoLineGroups(
            IList<Line> lines,
            float pageWidth)
        {
            if (!lines.Any())
            {
                yield break;
            }

            var currentGroup = new List<Line> { lines.First() };

            foreach (Line line in lines.Skip(1))
            {
                // The new line is compared with the group's last line only.
                if (ShouldMergeLines(currentGroup.Last(), line, pageWidth))
                {
                    currentGroup.Add(line);
                    continue;
                }

                // Completely new line group, yield the current one
                // and start a new line group for the current line.
                yield return new LineGroup(currentGroup);

                currentGroup.Clear();
                currentGroup.Add(line);
            }

            yield return new LineGroup(currentGroup);
        }

        /// <summary>
        /// Merges if any aligned fragment pair passes ShouldMergeFragments; a Line's Fragments and
        /// FontKeys are indexed in parallel here.
        /// </summary>
        private static bool ShouldMergeLines(
            Line previousLine,
            Line line,
            float pageWidth)
        {
            int n = previousLine.Fragments.Count;
            int m = line.Fragments.Count;
            foreach ((int henceFirst, int henceSecond) in WindowIndices(n, m))
            {
                if (ShouldMergeFragments(
                    previousLine.Fragments[henceFirst],
                    previousLine.FontKeys[henceFirst],
                    line.Fragments[henceSecond],
                    line.FontKeys[henceSecond],
                    pageWidth))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// All four tests must hold: a similar font key; the same guessed page alignment; at least
        /// 80% horizontal overlap; and a gap from the previous fragment's Bottom to this one's Top
        /// smaller than the taller height. A negative gap from overlapping boxes passes.
        /// </summary>
        private static bool ShouldMergeFragments(
            Fragment previousFragment,
            FontKey previousFontKey,
            Fragment fragment,
            FontKey fontKey,
            float pageWidth)
        {
            if (!fontKey.IsSimilarTo(previousFontKey))
            {
                return false;
            }

            if (FragmentGeometry.GuessPageAlignment(previousFragment, pageWidth)
                != FragmentGeometry.GuessPageAlignment(fragment, pageWidth))
            {
                return false;
            }

            if (fragment.Rectangle.HorizontalOverlapRatio(previousFragment.Rectangle) < 0.8)
            {
                return false;
            }

            var maxLeadTime = Math.Max(previousFragment.Rectangle.Height, fragment.Rectangle.Height);
            return fragment.Rectangle.Top - previousFragment.Rectangle.Bottom < maxLeadTime;
        }

        /// <summary>
        /// Slides the shorter index range along the longer one, pairing positions at each offset.
        /// For example, n 3 and m 2 gives (0,0),(1,1), then (1,0),(2,1). Equal lengths pair only
        /// the diagonal, and a zero length yields nothing.
        /// </summary>
        private static IEnumerable<(int FirstIndex, int SecondIndex)> WindowIndices(int n, int m)
        {
            if (n == m)
            {
                for (int i = 0; i < n; i++)
                {
                    yield return (i, i);
                }
            }
            else if (n > m)
            {
                for (int i = 0; i <= n - m; i++)
                {
                    for (int j = 0; j < m; j++)
                    {
                        yield return (j + i, j);
                    }
                }
            }
            else
            {
                for (int i = 0; i <= m - n; i++)
                {
                    for (int j = 0; j < n; j++)
                    {
                        yield return (j, j + i);
                    }
                }
            }
        }
    }
}
