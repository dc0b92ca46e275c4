using Aspose.Cells;

namespace Lornetec.Xlsx.Redline.Comparison.RowAlignment
{
	/// <summary>
	/// Chooses at most 20 column pairs to build row keys from, preferring known column alignments.
	/// </summary>
	internal static class ComparableColumns
	{
		private const int MaxColumnsToCheck = 20;

		public static IReadOnlyList<Pair> Get(
			Worksheet left,
			Worksheet right,
			IReadOnlyList<MaybePair> columnAlignments)
		{
			// We pick the first N columns from all those we know to be alignable.
			// This is biased towards the left-hand side of the sheet, but it's
			// better than nothing.
			var alignedColumns = columnAlignments
				.Where(pair => pair.Left.HasValue && pair.Right.HasValue)
				.Select(pair => new Pair(pair.Left.Value, pair.Right.Value))
				.Take(MaxColumnsToCheck)
				.ToList();

			if (alignedColumns.Count > 0)
				return alignedColumns;

			// With no aligned pairs, fall back to pairing columns by position; MaxDataColumn is
			// zero-based, so +1 gives a count, and an empty sheet (-1) yields zero columns.
			var maxColumns = Math.Min(
				left.Cells.MaxDataColumn,
				right.Cells.MaxDataColumn) + 1;

			return Enumerable.Range(0, Math.Min(MaxColumnsToCheck, maxColumns))
				.Select(index => new Pair(index, index))
				.ToList();
		}
	}
}
