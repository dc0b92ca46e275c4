using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// The single place that answers whether a table row may split across pages,
/// so every table producer answers it the same way.
/// </summary>
internal static class RowSplitPolicy
{
	/// <summary>
	/// False for an index past the last row; otherwise true for a row marked cant-split, any table
	/// with a LayoutSpan, or a leading header row.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	internal static bool CantSplit(TableModel table, int rowIndex, int leadingHeaderRows, LayoutContext ctx) =>
		rowIndex < table.Rows.Count
		&& (table.Rows[rowIndex].CantSplit
			|| table.LayoutSpan is not null
			|| rowIndex < leadingHeaderRows);
}
