/*
 * Builds a comparison snapshot of a worksheet by summarizing each of its first 1000 columns with
 * SimpleColumn.From.
 */
using Aspose.Cells;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Xlsx.Redline.Extensions;

namespace Lornetec.Xlsx.Redline.Comparison;

internal record class SimpleWorksheet(Worksheet Worksheet, ImmutableList<SimpleColumn> Columns)
{
    public static SimpleWorksheet From(Worksheet worksheet)
    {
        // MaxDataColumn is zero-based, so adding 1 turns it into a column count.
        var maxColumn = Math.Min(1000, worksheet.Cells.MaxDataColumn + 1);
        var columns = Enumerable.Range(0, maxColumn).Select(c => SimpleColumn.From(worksheet, c)).AsImmutableList();
        return new(worksheet, columns);
    }
}
