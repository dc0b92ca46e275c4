/*
 * Collapses table grid columns that nothing tells apart, mapping each original column boundary to
 * a boundary in a smaller grid. From feeds a MappingBuilder with each cell's column range from
 * every row, plus the whole grid range and each wide gridCol. It then keeps the resulting array,
 * which GetIndex, NumColumns and IsTrivial read.
 */
using System.Linq;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;
using Lornetec.Docx.Schema.XNames;

namespace Lornetec.Docx.Compare.Tables
{
    internal class ColumnConsolidationMapper
    {
        private readonly int[] _Mapping;

        private ColumnConsolidationMapper(int[] mapping)
        {
            // The mapping starts at zero and rises by zero or one per boundary, so neighbouring
            // original columns either merge or stay apart.
            Assert.That(mapping.First() == 0, "mapping.First() == 0");
            Assert.That(
                Enumerable.Range(1, mapping.Length - 1)
                    .All(i => mapping[i - 1] <= mapping[i]),
                @"Enumerable.Range(1, mapping.Length - 1)
                                .All(i => mapping[i - 1] <= mapping[i])");
            Assert.That(
                Enumerable.Range(1, mapping.Length - 1)
                    .All(i => mapping[i - 1] >= mapping[i] - 1),
                @"Enumerable.Range(1, mapping.Length - 1)
                                .All(i => mapping[i - 1] >= mapping[i] - 1)");

            _Mapping = mapping;
        }

        public static ColumnConsolidationMapper From(IReadOnlyXElement element)
        {
            var builder = new MappingBuilder();
            element
                .Elements(W.tr)
                .SelectMany(CellUtils.GetRowCellSpans)
                .ForEach(builder.Distinguish);

            var tblGrid = element.Element(W.tblGrid);
            if (tblGrid != null)
            {
                var grid = tblGrid.Elements(W.gridCol).ToArray();
                if (grid.Length > 0)
                {
                    // Covering the whole grid makes the mapping reach every gridCol even when rows
                    // are narrower, and each wide column is then kept apart.
                    builder.Distinguish(0, grid.Length);
                    Enumerable.Range(0, grid.Length)
                        .Where(idx => HasSignificantWidth(grid[idx]))
                        .ForEach(builder.Distinguish);
                }
            }

            return new ColumnConsolidationMapper(builder.ExtractMapping());
        }

        /// <summary>
        /// Widths below 300 as read by Conversions.ParseTwips may merge; a gridCol without a w
        /// attribute counts as narrow.
        /// </summary>
        private static bool IsSignificantWidth(int value)
        {
            return value >= 300;
        }

        private static bool HasSignificantWidth(IReadOnlyXElement gridCol)
        {
            Assert.That(gridCol.Name == W.gridCol, "gridCol.Name == W.gridCol");

            var wAttribute = gridCol.Attribute(W.w);
            if (wAttribute == null) return false;
            return IsSignificantWidth(Conversions.ParseTwips(wAttribute));
        }

        public int GetIndex(int col) { return _Mapping[col]; }

        public int NumColumns() { return _Mapping[_Mapping.Length - 1]; }

        /// <summary>
        /// True only when no columns merged, since the last entry never exceeds the original column
        /// count.
        /// </summary>
        public bool IsTrivial() { return NumColumns() >= _Mapping.Length - 1; }
    }
}
