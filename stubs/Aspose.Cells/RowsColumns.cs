// Stand-in for Aspose.Cells (package not served): rows and columns of a sheet's cell grid, with their
// hidden state (read from and written to SpreadsheetML by OpenXmlIo.cs).
using System.Collections;

namespace Aspose.Cells
{
    /// <summary>
    /// Rows and columns here carry only an index and a hidden flag stored in sets on the owning
    /// Cells, and their collections only enumerate and count, lacking the index accessor
    /// Aspose.Cells offers.
    /// </summary>
    public class Row
    {
        private readonly Cells _cells;

        internal Row(Cells cells, int index)
        {
            _cells = cells;
            Index = index;
        }

        public int Index { get; }

        public bool IsHidden
        {
            get => _cells.HiddenRows.Contains(Index);
            set
            {
                if (value) _cells.HiddenRows.Add(Index);
                else _cells.HiddenRows.Remove(Index);
            }
        }
    }

    public class Column
    {
        private readonly Cells _cells;

        internal Column(Cells cells, int index)
        {
            _cells = cells;
            Index = index;
        }

        public int Index { get; }

        public bool IsHidden
        {
            get => _cells.HiddenColumns.Contains(Index);
            set
            {
                if (value) _cells.HiddenColumns.Add(Index);
                else _cells.HiddenColumns.Remove(Index);
            }
        }
    }

    public class RowCollection : IEnumerable
    {
        private readonly Cells _cells;

        internal RowCollection(Cells cells) => _cells = cells;

        private List<int> Indexes() =>
            _cells.Store.Keys.Select(k => k.Row).Concat(_cells.RowHeights.Keys).Concat(_cells.HiddenRows).Distinct().OrderBy(i => i).ToList();

        public int Count => Indexes().Count;

        public IEnumerator GetEnumerator() => Indexes().Select(i => new Row(_cells, i)).ToList().GetEnumerator();
    }

    public class ColumnCollection : IEnumerable
    {
        private readonly Cells _cells;

        internal ColumnCollection(Cells cells) => _cells = cells;

        private List<int> Indexes() =>
            _cells.Store.Keys.Select(k => k.Column).Concat(_cells.ColumnWidths.Keys).Concat(_cells.HiddenColumns).Distinct().OrderBy(i => i).ToList();

        public int Count => Indexes().Count;

        public IEnumerator GetEnumerator() => Indexes().Select(i => new Column(_cells, i)).ToList().GetEnumerator();
    }
}
