/*
 * Turns a scroll map's pixel alignment points into an ordered list of left/right page pairs for
 * export. Each point is first mapped to the page it falls on in each document. Those index pairs
 * are then walked in order. PadPagePairs emits any skipped pages before each new pair and advances
 * a shared two-slot counter of the next unemitted page per side. Pages after the last pair are
 * appended at the end.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.Compare.ScrollAlignment;
using Lornetec.Utilities.NetStandard;

namespace Lornetec.ExportComparisonAsPdf;

/// <summary>
///     A utility class for converting a list of pixel alignment points, to a list of page alignment points.
/// </summary>
public static class PagePairGenerator
{
    /// <summary>
    ///     A utility function for converting a list of pixel alignment points, to a list of page alignment points.
    /// </summary>
    /// <param name="map">The <see cref="ScrollMap">ScrollMap</see> object generated from the comparison</param>
    public static IReadOnlyList<PdfPagePair> GeneratePagePairList(ScrollMap map)
    {
        // The last page-start entry marks each document's end, so alignment points at or beyond it
        // on either side are dropped.
        var documentBottom = map.LeftPageStarts[^1];
        var rightPages = map.RightPageStarts[^1];
        var relevantAlignmentPoints = map.AlignmentPoints
            .Where(p => p[0] < documentBottom && p[1] < rightPages).ToList();
        // The list is seeded with [0, 0] and the scan starts at 1, so the first relevant point is
        // never mapped. Each later point advances a side by at most one page, and only when its
        // pixel is strictly past that side's next page start.
        var pageIndices = new List<int[]> { new[] { 0, 0 } };

        var indices = new int[2];
        for (var i = 1; i < relevantAlignmentPoints.Count; i++)
        {
            var point = relevantAlignmentPoints[i];
            if (point[0] > map.LeftPageStarts[indices[0] + 1])
            {
                indices[0]++;
            }

            if (point[1] > map.RightPageStarts[indices[1] + 1])
            {
                indices[1]++;
            }

            pageIndices.Add([indices[0], indices[1]]);
        }

        var outputList = new List<PdfPagePair>();
        // Holds the next page not yet emitted on each side; PadPagePairs mutates it in place.
        var lastIndices = new[] { 0, 0 };
        for (var i = 0; i < pageIndices.Count; i++)
        {
            var currentIndices = pageIndices[i];
            // Both pages were already emitted, so nothing is added.
            if (currentIndices[0] < lastIndices[0] && currentIndices[1] < lastIndices[1])
            {
                continue;
            }

            // Example: with lastIndices [0,0] and current [2,1], the gap pages zip to (0,0) and
            // (1,null), then (2,1) is added, and lastIndices becomes [3,2].
            if (currentIndices[0] >= lastIndices[0] && currentIndices[1] >= lastIndices[1])
            {
                outputList.AddRange(PadPagePairs(currentIndices[0], currentIndices[1], lastIndices));
                continue;
            }

            // The left page is new but the right one is already used. Look ahead while the left
            // index stays the same for an entry whose right page is still free. If none is found,
            // the left page is paired with null.
            if (currentIndices[0] >= lastIndices[0])
            {
                int? rightChangeFound = null;
                for (var k = i; k < pageIndices.Count; k++)
                {
                    var subsequentIndex = pageIndices[k];
                    if (subsequentIndex[0] > currentIndices[0])
                    {
                        break;
                    }

                    if (subsequentIndex[1] >= lastIndices[1])
                    {
                        rightChangeFound = subsequentIndex[1];
                        break;
                    }
                }

                outputList.AddRange(PadPagePairs(currentIndices[0], rightChangeFound, lastIndices));
                continue;
            }

            // Mirror case: the right page is new, so search ahead for a free left page.
            if (currentIndices[1] >= lastIndices[1])
            {
                int? leftChangeFound = null;
                for (var k = i; k < pageIndices.Count; k++)
                {
                    var subsequentIndex = pageIndices[k];
                    if (subsequentIndex[1] > currentIndices[1])
                    {
                        break;
                    }

                    if (subsequentIndex[0] >= lastIndices[0])
                    {
                        leftChangeFound = subsequentIndex[0];
                        break;
                    }
                }

                outputList.AddRange(PadPagePairs(leftChangeFound, currentIndices[1], lastIndices));
                continue;
            }
        }

        // Emits all remaining pages up to Count - 1 on each side, zipped so the longer document's
        // extra pages still appear.
        var leftList = EnumerableUtilities.RangePython(lastIndices[0], map.LeftPageStarts.Count - 1, 1).Select(i => (int?)i);
        var rightList = EnumerableUtilities.RangePython(lastIndices[1], map.RightPageStarts.Count - 1, 1).Select(i => (int?)i);
        outputList.AddRange(leftList.ZipLongest(rightList).Select(p => new PdfPagePair(p[0], p[1])));

        return outputList;
    }

    /// <summary>
    ///     A utility to pad page alignments between the last two alignments.
    /// </summary>
    /// <param name="leftIndex">The first page index</param>
    /// <param name="rightIndex">The second page index</param>
    /// <param name="lastIndices">The previous two page alignment values</param>
    private static IEnumerable<PdfPagePair> PadPagePairs(int? leftIndex, int? rightIndex, int[] lastIndices)
    {
        IEnumerable<int?> left;
        if (leftIndex != null)
        {
            left = EnumerableUtilities.RangePython(lastIndices[0], (int)leftIndex, 1).Select(i => (int?)i);
        }
        else
        {
            left = new List<int?>();
        }

        IEnumerable<int?> right;
        if (rightIndex != null)
        {
            right = EnumerableUtilities.RangePython(lastIndices[1], (int)rightIndex, 1).Select(i => (int?)i);
        }
        else
        {
            right = new List<int?>();
        }

        var outputPairs = left.ZipLongest(right).ToList();

        // The target pair goes after the gap pages, with null on any side that found no match.
        outputPairs.Add([leftIndex, rightIndex]);
        if (leftIndex != null)
        {
            // Moves past the paired page. A null side leaves its counter unchanged, so its pages
            // stay available for later pairs.
            lastIndices[0] = (int)leftIndex + 1;
        }

        if (rightIndex != null)
        {
            lastIndices[1] = (int)rightIndex + 1;
        }

        return outputPairs.Select(p => new PdfPagePair(p[0], p[1]));
    }
}
