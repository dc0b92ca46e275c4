using System.Collections.Generic;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// <c>w:vMerge</c> active-merge tracker: a <c>restart</c> opens a merge that runs over the
/// following visible rows that continue it, so the row that ends the merge can grow to hold
/// the merged cell's content height. Fully hidden rows are skipped.
/// </summary>
internal sealed class VerticalMergeSpans(TableGridIndex grid, TableModel table)
{
	private TableGridIndex Grid = grid;
	private TableModel Table = table;

	private readonly List<ActiveMerge> active = [];

	/// <summary>
	/// Extra height this row needs so that every merge ending at it reaches its content height:
	/// active merges that continue into and end at this row, and restart cells whose merge ends here.
	/// </summary>
	internal double MergeGrowth(int rowIndex, double height, double leadingGap, RowFrame frame)
	{
		double growth = 0;
		foreach (ActiveMerge m in active)
		{
			// Only merges whose next visible row is this one and that end here can ask for growth.
			if (ContinuesAfter(in m, rowIndex) && IsMergeEnd(rowIndex, m.StartColumn))
			{
				// The merge must fit in the rows already spanned plus this row and its leading
				// gap.
				double deficit = m.ContentHeight - (m.SpanAccum + leadingGap + height);
				if (deficit > growth) growth = deficit;
			}
		}
		foreach (CellFrame c in frame.Cells)
		{
			if (c.Cell.Properties.VerticalMerge == VerticalMerge.Restart && IsMergeEnd(rowIndex, c.StartColumn))
			{
				// A restart that no following visible row continues must fit its content in this
				// row alone.
				double deficit = c.MergeContentHeight - height;
				if (deficit > growth) growth = deficit;
			}
		}
		return growth;
	}

	internal void AdvanceMerges(int rowIndex, RowFrame frame, double height, double leadingGap)
	{
		// Iterating backwards lets RemoveAt drop entries without skipping the next one.
		for (int m = active.Count - 1; m >= 0; m--)
		{
			ActiveMerge merge = active[m];
			// A merge that doesn't continue into this row, or ends at it, is dropped;
			// otherwise this row's height is added to its span.
			if (!ContinuesAfter(in merge, rowIndex)) { active.RemoveAt(m); continue; }
			if (IsMergeEnd(rowIndex, merge.StartColumn)) { active.RemoveAt(m); continue; }
			// The leading gap of each continuing row counts toward the span, matching the deficit
			// in MergeGrowth.
			merge.SpanAccum += leadingGap + height;
			merge.LastRow = rowIndex;
			// ActiveMerge is a struct, so the changed copy must be written back to the list.
			active[m] = merge;
		}
		foreach (CellFrame c in frame.Cells)
		{
			if (c.Cell.Properties.VerticalMerge == VerticalMerge.Restart
				&& !IsMergeEnd(rowIndex, c.StartColumn))
			{
				// A restart continued by the next visible row opens a merge spanning this row.
				active.Add(new ActiveMerge(c.StartColumn, c.MergeContentHeight, height, rowIndex));
			}
		}
	}

	private bool ContinuesAfter(in ActiveMerge m, int r)
	{
		// A merge continues only when the first visible row after its last covered row is exactly
		// r, so a non-adjacent row never extends it.
		int n = NextVisibleRow(m.LastRow + 1);
		return n == r && Grid.RowContinuesMergeAt(r, m.StartColumn);
	}

	/// <summary>
	/// The array copy keeps the snapshot apart from later changes to the active list.
	/// </summary>
	internal Snapshot Capture() => new(active.ToArray());

	internal void Restore(in Snapshot snapshot)
	{
		active.Clear();
		// The snapshot's structs are copied back, so later changes don't alter the snapshot.
		active.AddRange(snapshot.Spans);
	}

	private bool IsMergeEnd(int r, int col)
	{
		int n = NextVisibleRow(r + 1);
		// Running past the last row counts as the end of the merge.
		return n >= Table.Rows.Count || !Grid.RowContinuesMergeAt(n, col);
	}

	private int NextVisibleRow(int r)
	{
		// Fully hidden rows are skipped, so merges bridge them without adding their height.
		while (r < Table.Rows.Count && HiddenParagraphFilter.IsRowFullyHidden(Table.Rows[r]))
			r++;
		return r;
	}

	internal readonly record struct Snapshot(ActiveMerge[] Spans);

	internal struct ActiveMerge(int startColumn, double contentHeight, double spanAccum, int lastRow)
	{
		public int StartColumn { get; } = startColumn;
		public double ContentHeight { get; } = contentHeight;
		public double SpanAccum { get; set; } = spanAccum;
		public int LastRow { get; set; } = lastRow;
	}
}
