/*
 * Tracks the vertical fill of one section's column bands: which column is current, the cursor
 * inside it, the shared region top, the deepest bottom reached in any column, and how many blocks
 * were placed when the column began. RestartAt opens a region at a given top, TryAdvanceColumn and
 * ResumeInNextColumn move right, and NoteFragmentBottom raises the bottom that FillBottom and the
 * separators report. Capture and Restore let a probe roll the whole region back.
 */
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

internal sealed class ColumnRegion
{
	private double pendingSpaceAfter;

	private double maxColumnBottom;

	private int blocksAtColumnStart;

	internal IReadOnlyList<ColumnBand> Columns { get; private set; } = Array.Empty<ColumnBand>();

	internal ColumnBand Current => Columns[Index];

	internal int Index { get; private set; }

	internal int ColumnCount => Columns.Count;

	internal bool IsLastColumn => Index >= Columns.Count - 1;

	internal double Top { get; private set; }

	internal double Cursor { get; set; }

	internal double PendingSpaceAfter
	{
		get
		{
			return pendingSpaceAfter;
		}
		set
		{
			pendingSpaceAfter = value;
		}
	}

	/// <summary>
	/// The lowest point the region reaches: a first column ending at 500 and a cursor at 320 in the
	/// second give 500.
	/// </summary>
	internal double FillBottom => Math.Max(Cursor, maxColumnBottom);

	internal void RebuildBands(SectionGeometry flowGeometry)
	{
		Columns = ColumnBandBuilder.BuildColumnBands(flowGeometry.Section.PageSetup.Columns, flowGeometry.ContainerX, flowGeometry.ContentWidth);
	}

	internal void RestartAt(double top, int placedBlockCount)
	{
		Index = 0;
		blocksAtColumnStart = placedBlockCount;
		Top = top;
		Cursor = top;
		maxColumnBottom = top;
		pendingSpaceAfter = 0.0;
	}

	/// <summary>
	/// In the last column this returns false and changes nothing.
	/// </summary>
	internal bool TryAdvanceColumn(int placedBlockCount)
	{
		if (IsLastColumn)
		{
			return false;
		}
		Index++;
		Cursor = Top;
		pendingSpaceAfter = 0.0;
		blocksAtColumnStart = placedBlockCount;
		return true;
	}

	/// <summary>
	/// Clamps at the last column, so when already there it keeps the index but still returns the
	/// cursor to the top.
	/// </summary>
	internal void ResumeInNextColumn(int placedBlockCount)
	{
		Index = Math.Min(Index + 1, Columns.Count - 1);
		blocksAtColumnStart = placedBlockCount;
		Cursor = Top;
		pendingSpaceAfter = 0.0;
	}

	internal void NoteFragmentBottom(double contentBottom)
	{
		maxColumnBottom = Math.Max(maxColumnBottom, contentBottom);
	}

	internal bool ColumnHasContent(int placedBlockCount)
	{
		return placedBlockCount > blocksAtColumnStart;
	}

	internal int ColumnBlockStart => blocksAtColumnStart;

	internal IReadOnlyList<ColumnSeparator> CloseSeparators(bool drawSeparator)
	{
		if (!drawSeparator || Columns.Count < 2)
		{
			return Array.Empty<ColumnSeparator>();
		}
		double top = Top;
		double fillBottom = FillBottom;
		// A region shorter than 0.01 pt draws no separators.
		if (fillBottom - top <= 0.01)
		{
			return Array.Empty<ColumnSeparator>();
		}
		List<ColumnSeparator> list = new List<ColumnSeparator>(Columns.Count - 1);
		for (int i = 0; i < Columns.Count - 1; i++)
		{
			// The line sits midway in the gap: X 72, width 200 and space 36 give 290.
			double x = Columns[i].X + Columns[i].Width + Columns[i].SpaceAfter / 2.0;
			list.Add(new ColumnSeparator(x, top, fillBottom, 0.5));
		}
		return list;
	}

	/// <summary>
	/// Keeps the band list, so a restore also undoes a RebuildBands made after the capture.
	/// </summary>
	internal readonly record struct Snapshot(double Y, int Col, double PendingAfter, int BlocksAtColumnStart, double RegionTop, double MaxColumnBottom, IReadOnlyList<ColumnBand> Bands);

	internal Snapshot Capture()
	{
		return new Snapshot(Cursor, Index, pendingSpaceAfter, blocksAtColumnStart, Top, maxColumnBottom, Columns);
	}

	internal void Restore(Snapshot snapshot)
	{
		Cursor = snapshot.Y;
		Index = snapshot.Col;
		pendingSpaceAfter = snapshot.PendingAfter;
		blocksAtColumnStart = snapshot.BlocksAtColumnStart;
		Top = snapshot.RegionTop;
		maxColumnBottom = snapshot.MaxColumnBottom;
		Columns = snapshot.Bands;
	}
}
