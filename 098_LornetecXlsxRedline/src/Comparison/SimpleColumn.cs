/*
 * Summarizes one worksheet column from at most its first 200 rows so columns can be compared
 * cheaply. From samples the cells and looks for a repeated R1C1 formula first, then uses that
 * formula's row to find the header above it. It also builds a capped text fingerprint and a set of
 * non-empty values. A column with no values in the sampled rows gets an Empty placeholder with
 * header index -1.
 */
using System.Text;

using Aspose.Cells;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xlsx.Redline.Extensions;

namespace Lornetec.Xlsx.Redline.Comparison;

internal record class SimpleColumn(
    int Index,
    string Header,
    int HeaderIndex,
    string Formula,
    string StringValue,
    HashSet<string> Values,
    bool IsEmpty)
{
    private static SimpleColumn Empty(int index)
    {
        return new SimpleColumn(index, string.Empty, -1, string.Empty, string.Empty, new HashSet<string>(), true);
    }

    public static SimpleColumn From(Worksheet ws, int index)
    {
        const int maxRows = 200;

        // MaxDataRow is zero-based and capped at 200; a result of zero or less is treated as an
        // empty column.
        var maxRow = Math.Min(ws.Cells.MaxDataRow, maxRows);
        if (maxRow <= 0)
            return Empty(index);

        var cells = Enumerable.Range(0, maxRow).Select(r => ws.Cells[r, index]).ToList();
        var allEmpty = cells.All(c => c.Value is null);
        if (allEmpty)
            return Empty(index);

        // Formula detection runs first because its row index tells the header search where to
        // look.
        var (formula, formulaIndex) = LikelyColumnFormula(cells);
        var (header, headerIndex) = LikelyColumnHeader(cells, formulaIndex);

        var values = cells.Where(cell => !cell.IsErrorValue)
            .Select(cell => cell.ToAlignableValue(false, false));

        // Appends error-free values in row order until the text passes 200 characters, so one long
        // value can overshoot: 190 characters plus a 30-character value gives 220.
        var sb = new StringBuilder();
        foreach (var v in values)
        {
            sb.Append(v);

            if (sb.Length > maxRows)
                break;
        }

        // The value set uses different ToAlignableValue options and drops null or empty results;
        // duplicate values collapse into one entry.
        var cellValues = cells
            .Select(cell => cell.ToAlignableValue(true, true))
            .Where(val => !val.IsNullOrEmpty())
            .ToHashSet();

        return new SimpleColumn(index, header, headerIndex, formula, sb.ToString(), cellValues!, allEmpty);
    }

    private static (string, int) LikelyColumnHeader(List<Cell> cells, int formulaIndex)
    {
        // With a detected formula, the header is the nearest non-empty string above the formula's
        // first row, scanning upward from formulaIndex - 1.
        if (formulaIndex != -1)
        {
            return Enumerable.Range(0, formulaIndex).Reverse()
                .Select(r => new { r, header = cells[r].Value as string })
                .Where(a => !a.header.IsNullOrEmpty())
                .Select(a => (a.header!, a.r))
                .FirstOrDefault();
        }

        var numericCount = cells.Count(c => c.IsNumericValue || c.IsFormula);
        var strValCount = cells.Count(c => c.Value is string s && !s.IsNullOrEmpty());

        // A mostly numeric column, with at most 3 strings and at least 10 numbers or formulas, may
        // have its title below row 0, so the first string in the top 50 rows is taken.
        if (strValCount <= 3 && numericCount >= 10)
        {
            return Enumerable.Range(0, Math.Min(cells.Count, 50))
                .Select(r => new { r, header = cells[r].Value as string })
                .Where(a => !a.header.IsNullOrEmpty())
                .Select(a => (a.header!, a.r))
                .FirstOrDefault();
        }

        // Otherwise only row 0 can be the header, and only when it holds a string.
        if (cells[0].Value is not string header)
            return (string.Empty, -1);

        return (header, 0);
    }

    private static (string, int) LikelyColumnFormula(List<Cell> cells)
    {
        // R1C1 text is compared because a formula filled down a column reads the same on every row
        // in that notation.
        var strCells = cells.Select(c => c.R1C1Formula).ToList();
        var strings = strCells.Where(s => !s.IsNullOrEmpty()).ToList();

        if (strings.Count < 10)
            return (string.Empty, -1);

        // Example: if 12 rows share one formula and 3 rows hold other formulas, that formula and
        // the index of its first row are returned; fewer than 10 matches yield an empty string and
        // -1.
        var formula = strings.Mode();
        if (strings.Count(f => f == formula) >= 10)
            return (formula, strCells.IndexOf(formula));
        else
            return (string.Empty, -1);
    }
}
