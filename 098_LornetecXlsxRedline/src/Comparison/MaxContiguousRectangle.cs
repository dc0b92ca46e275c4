/*
 * Finds the largest all-true rectangle by turning each matrix row into a histogram of true runs
 * ending at that row. Each histogram is solved with a stack for its largest rectangle, and the row
 * whose rectangle has the greatest area supplies the bottom edge.
 */
using Lornetec.Utilities.NetStandard.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Xlsx.Redline.Comparison;

/// <summary>
/// Finds the largest rectangle of true cells within a boolean matrix.
/// </summary>
internal static class MaxContiguousRectangle
{
    public static Rect FindLargestRect(bool[,] matrix)
    {
        var (row, grounded) = RowHistograms(matrix)
            .Select((h, r) => (r, he: LargestGroundedRect(h)))
            .ArgMax(p => p.he.Size);

        return grounded.BottomAt(row);
    }

    private static IEnumerable<List<int>> RowHistograms(bool[,] matrix)
    {
        int rows = matrix.GetLength(0);
        int cols = matrix.GetLength(1);

        var accum = Enumerable.Repeat(0, cols).ToList();
        for (int r = 0; r < rows; ++r)
        {
            // A true cell extends the run above it by one and a false cell resets it; building a
            // new list for each row keeps earlier histograms unchanged.
            accum = accum
                .Select((v, c) => matrix[r, c] ? v + 1 : 0)
                .ToList();
            yield return accum;
        }
    }

    private record GroundedRect(int StartCol, int EndCol, int Height)
    {
        public int Size => (EndCol - StartCol + 1) * Height;

        public Rect BottomAt(int rowNumber)
        {
            return new(
                new(rowNumber - Height + 1, StartCol),
                new(rowNumber, EndCol));
        }
    }

    private static GroundedRect LargestGroundedRect(List<int> histogram)
    {
        var best = new GroundedRect(0, 0, 0);

        var stack = new Stack<int>();
        // The -1 sentinel makes the left edge 0 once every taller bar is popped, and the appended
        // 0 flushes the bars still left on the stack.
        stack.Push(-1);
        foreach (var (toBar, index) in histogram.Append(0).SelectWithIndex(0))
        {
            while (stack.Peek() >= 0 && histogram[stack.Peek()] > toBar)
            {
                var previousIndex = stack.Pop();
                var fromStart = stack.Peek() + 1;
                var barHeight = histogram[previousIndex];
                // For [2,1,2] this yields columns 0-0 at height 2, then 2-2 at height 2, then 0-2
                // at height 1 with area 3, which becomes the best.
                var cur = new GroundedRect(fromStart, index - 1, barHeight);
                if (cur.Size > best.Size)
                    best = cur;
            }
            stack.Push(index);
        }

        return best;
    }
}
