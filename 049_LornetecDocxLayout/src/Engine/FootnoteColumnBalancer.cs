namespace Lornetec.Docx.Layout.Engine;

/// <summary>Footnote column balancing: distributes footnotes over columns and measures the balanced block height.</summary>
internal static class FootnoteColumnBalancer
{
    /// <summary>The column each note lands in (<c>0..columns-1</c>): notes fill columns left to right; a column is closed once it reaches the ideal
    /// height (total height divided by the column count), or when only as many notes remain as columns still empty. The last column takes the rest.</summary>
    public static int[] Assign(IReadOnlyList<double> heights, int columns, double interNoteGap)
    {
        var n = heights.Count;
        var assigned = new int[n];
        // With one column or none, every note stays in column 0; the zero-filled array already
        // says that.
        if (columns <= 1 || n == 0)
        {
            return assigned;
        }

        double total = 0;
        for (var j = 0; j < n; j++)
        {
            total += heights[j];
        }
        // Total height counts a gap between each pair of notes, as if they were stacked in one
        // column.
        total += (n - 1) * interNoteGap;
        var ideal = total / columns;

        var col = 0;
        double colH = 0;
        for (var i = 0; i < n; i++)
        {
            // A column closes only once it holds a note, so an empty column is never skipped. The
            // second test leaves one note for each remaining column. Example: heights 10, 10, 40
            // in two columns give ideal 30 with no gap; notes 0 and 1 share column 0, since the
            // check runs before adding each note.
            if (col < columns - 1 && colH > 0 && (colH >= ideal || n - i <= columns - 1 - col))
            {
                col++;
                colH = 0;
            }
            assigned[i] = col;
            // No gap goes before the first note in a column.
            if (colH > 0)
            {
                colH += interNoteGap;
            }
            colH += heights[i];
        }
        return assigned;
    }

    /// <summary>A footnote block's balanced height: the tallest column under <see cref="Assign"/>.</summary>
    public static double BalancedHeight(IReadOnlyList<double> heights, int columns, double interNoteGap)
    {
        var n = heights.Count;
        if (n == 0)
        {
            return 0;
        }
        var assigned = Assign(heights, columns, interNoteGap);
        // Columns of zero or less still get one slot, though Assign then puts every note in column
        // 0.
        var colH = new double[Math.Max(1, columns)];
        for (var i = 0; i < n; i++)
        {
            var c = assigned[i];
            // Gaps fall between notes in the same column, matching the running height in Assign.
            if (colH[c] > 0)
            {
                colH[c] += interNoteGap;
            }
            colH[c] += heights[i];
        }
        double max = 0;
        foreach (var h in colH)
        {
            if (h > max)
            {
                max = h;
            }
        }
        return max;
    }
}
