/*
 * Produces one HTML table that marks the differences between a left and a right table. Compare
 * first handles ignored tables and one-sided input, then sends tables that contain any nested
 * table to NestedTableComparer. Tables with the same shape are compared position by position, and
 * all others go through the external table diff. On the diff path, DiffCellBuilder turns the
 * alignment into cell operations, CompareRows rebuilds each row from its right or left source row,
 * and CompareCell marks each cell as compared, inserted or deleted. Every result table is an empty
 * clone of the right table, filled with the new rows.
 */
using Lornetec.Html.Compare.Comparison.Tables.Adapter;
using Lornetec.Html.Compare.Comparison.Tables.Nested;
using Lornetec.Html.Model.Elements;
using Lornetec.TableDiff;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Html.Compare.Comparison.Tables
{
    internal class TableComparer
    {
        private readonly HtmlComparerCore htmlComparer;
        private readonly HtmlCompareOptions options;

        public TableComparer(HtmlComparerCore htmlComparer, HtmlCompareOptions options)
        {
            this.htmlComparer = htmlComparer;
            this.options = options;
        }

        public HtmlContainer Compare(HtmlTable? left, HtmlTable? right)
        {
            // At least one side must exist, because a missing side is read as a whole-table insert
            // or delete.
            Assert.That(left != null || right != null, "left is not null || right is not null");

            // Null options count as not ignoring tables. When tables are ignored, the right table
            // is copied as it is, and a left-only table becomes a NullElement, so it vanishes from
            // the output.
            if (options?.IgnoreTables == true)
            {
                if (right != null)
                {
                    return (HtmlTable)right.Clone();
                }
                return new NullElement();
            }

            if (right == null)
                return left.AsDeleted();

            if (left == null)
                return right.AsInserted();

            // This check comes first, so a nested table anywhere in either table bypasses both of
            // the flat comparison paths.
            if (HasNestedTables(left, right))
            {
                var ntc = new NestedTableComparer(htmlComparer, options);
                return ntc.Compare(left, right);
            }

            else if (RowsAreEqual(left, right))
            {
                return CompareCells(left, right);
            }
            else
            {
                return CompareTableDiff(left, right);
            }
        }

        /// <summary>
        /// Returns true <paramref name="left"/> or <paramref name="right"/>
        /// contain a nested <see cref="HtmlTable"/>
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        private static bool HasNestedTables(HtmlTable left, HtmlTable right)
        {
            return left.Descendants<HtmlTable>().Any() || right.Descendants<HtmlTable>().Any();
        }

        /// <summary>
        /// Here equal means same shape, not same content: the row counts match and each cell
        /// position has the same ColSpan. ZipLongest pads a shorter row with null, so a left row of
        /// 3 cells against a right row of 2 compares a span with null and returns false.
        /// </summary>
        private static bool RowsAreEqual(HtmlTable left, HtmlTable right)
        {
            // check whether rows are equal
            if (left.Rows.Count() != right.Rows.Count())
            {
                return false;
            }

            // check whether cells are equal
            return !EnumerableExtensions.Zip(left.Rows, right.Rows).Any(p =>
                p.Item1.Cells.ZipLongest(p.Item2.Cells).Any(q =>
                    q.Item1?.ColSpan != q.Item2?.ColSpan));
        }

        /// <summary>
        /// RowsAreEqual has already matched the row and cell counts, so Zip pairs every cell one to
        /// one, and each pair goes through the full HTML comparer.
        /// </summary>
        private HtmlTable CompareCells(HtmlTable left, HtmlTable right)
        {
            var resultTable = (HtmlTable)right.CloneWithoutChildren();

            foreach (var (leftRow, rightRow) in EnumerableExtensions.Zip(left.Rows, right.Rows))
            {
                var diffRow = (HtmlTableRow)rightRow.CloneWithoutChildren();

                foreach (var (leftCell, rightCell) in EnumerableExtensions.Zip(leftRow.Cells, rightRow.Cells))
                {
                    var cell = htmlComparer.Compare(leftCell, rightCell);
                    diffRow.Add(cell);
                }

                resultTable.Add(diffRow);
            }

            return resultTable;
        }

        private HtmlTable CompareTableDiff(HtmlTable left, HtmlTable right)
        {
            var leftTable = Adapter.Table.From(left);
            var rightTable = Adapter.Table.From(right);
            var result = global::Lornetec.TableDiff.TableComparer.CompareTables(leftTable, rightTable, '⌑');
            var diffCells = DiffCellBuilder.Build(result);
            // CompareRows yields its rows lazily, so the cell comparisons actually run inside the
            // loop below.
            var diffRows = CompareRows(leftTable, rightTable, result, diffCells);

            var resultTable = (HtmlTable)right.CloneWithoutChildren();

            foreach (var row in diffRows)
            {
                resultTable.Add(row);
            }

            return resultTable;
        }

        private IEnumerable<HtmlTableRow> CompareRows(
            Table leftTable, Table rightTable, DiffTableResult result, CellArray<DiffCell> diffCells)
        {
            foreach (var (cells, rowIndex) in diffCells.ToList().SelectWithIndex())
            {
                // Rows whose positions are all null carry no real cell and are left out of the
                // output.
                var actualCells = cells.WhereNotNull().ToList();
                if (actualCells.Count == 0)
                    continue;

                // A row that also exists in the right table takes its element attributes from the
                // right row. A row found only in the left table, such as a deleted row, takes them
                // from the left row.
                bool foundInRight = result.RevisionToRightRowMap.TryGetValue(rowIndex, out int revisionRowIndex);

                HtmlTableRow diffRow = (HtmlTableRow)((foundInRight) ?
                    rightTable.Rows[revisionRowIndex].Element :
                    leftTable.Rows[result.RevisionToLeftRowMap[rowIndex]].Element).CloneWithoutChildren();

                foreach (var cell in actualCells.Select(ToResultCell))
                {
                    diffRow.Add(cell);
                }
                yield return diffRow;
            }
        }

        private HtmlTableCell ToResultCell(DiffCell diffCell)
        {
            var result = CompareCell(diffCell);
            // The cell's own ColSpan is replaced by the effective span, so split and merged cells
            // line up in the combined grid.
            result.ColSpan = diffCell.EffectiveColSpan;
            return result;
        }

        private HtmlTableCell CompareCell(DiffCell diffCell)
        {
            // Operations that keep only the left cell render it as deleted, and operations that
            // keep only the right cell render it as inserted. Match is the only case that compares
            // the contents of both cells.
            switch (diffCell.Operation)
            {
                case CellOperation.Match:
                {
                    return htmlComparer.Compare(
                        diffCell.LeftParent.Element,
                        diffCell.RightParent.Element);
                }
                case CellOperation.RowDelete:
                case CellOperation.CellDelete:
                case CellOperation.HMerge:
                {
                    var leftCell = diffCell.LeftParent.Element;
                    return leftCell.AsDeleted();
                }
                case CellOperation.RowInsert:
                case CellOperation.CellInsert:
                case CellOperation.HSplit:
                {
                    var rightCell = diffCell.RightParent.Element;
                    return rightCell.AsInserted();
                }
                default:
                {
                    throw new InvalidOperationException($"Unexpected cell operation: {diffCell.Operation}");
                }
            }
        }
    }
}
