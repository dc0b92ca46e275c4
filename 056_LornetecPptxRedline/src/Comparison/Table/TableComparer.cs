/*
 * Marks up the differences between two tables by editing the right table in place so that it
 * becomes the redline result. Compare aligns columns and rows, records each table's merged cell
 * groups, and then unmerges both tables. SynchronizeTableStructure inserts cloned columns and rows
 * for deleted ones and registers the insert and delete events. It then visits every cell of the
 * combined grid, shading added and deleted cells and passing shared cells to the text frame
 * comparer. The merges recalculated from the alignments are applied last, so they must come after
 * the restructuring.
 */
using System.Runtime.CompilerServices;
using Aspose.Slides;
using Lornetec.Pptx.ChangeList;
using Lornetec.Pptx.ChangeList.Events;
using Lornetec.Pptx.Redline.Extensions;
using Lornetec.Utilities.NetStandard.Algorithms;
using Lornetec.Utilities.NetStandard.Extensions;
// ReSharper disable LoopCanBeConvertedToQuery STYLE

namespace Lornetec.Pptx.Redline.Comparison.Table;

public class TableComparer
{
	public delegate TableComparer Factory(PowerPointRedlineConfig config);

	private readonly PowerPointRedlineConfig _config;
	private readonly TextFrameComparer _textFrameComparer;

	public TableComparer(PowerPointRedlineConfig config)
	{
		_config = config;
		_textFrameComparer = new TextFrameComparer(config);
	}

	public void Compare(ITable leftTable, ITable rightResultTable, ISlideEventRegistry registry)
	{
		// The position of each pair in these lists is later used as its column or row index in the
		// result table.
		List<AlignmentPair> alignedCols = ColumnAligner.Align(leftTable.Columns, rightResultTable.Columns)
			.ToList();
		List<AlignmentPair> alignedRows = RowAligner.Align(leftTable.Rows, rightResultTable.Rows)
			.ToList();

		// The merge groups are read before the unmerge step, because unmerging would erase them.
		var leftMergedCellGroups = leftTable.GetMergedCellGroups().ToList();
		var rightMergedCellGroups = rightResultTable.GetMergedCellGroups().ToList();

		var mergedCellAligner = new MergedCellAligner(
			alignedRows,
			alignedCols,
			leftMergedCellGroups,
			rightMergedCellGroups);

		// Unmerge the cells before doing any other restructuring
		leftTable.UnmergeAllCells();
		rightResultTable.UnmergeAllCells();

		SynchronizeTableStructure(alignedRows, alignedCols, leftTable, rightResultTable, registry);

		// Recalculate all the merges after table restructuring/alignment
		IReadOnlyList<MergedCellGroup> allResultMergedCellGroups =
			mergedCellAligner.CalculateMergedCellGroupsForResultTable().ToList();

		// Mergeback cells
		foreach (MergedCellGroup group in allResultMergedCellGroups)
		{
			// Each group is merged without splitting existing cells; the loop relies on the
			// unmerged, restructured grid.
			rightResultTable.MergeCells(group, allowSplitting: false);
		}
	}

	private void SynchronizeTableStructure(
		IReadOnlyList<AlignmentPair> rowAlignments,
		IReadOnlyList<AlignmentPair> colAlignments,
		ITable leftTable,
		ITable rightResultTable,
		ISlideEventRegistry registry)
	{
		// ADDED / DELETED columns
		foreach ((AlignmentPair pair, int index) in colAlignments.Indexed())
		{
			switch (pair.Left, pair.Right)
			{
				case (not null, null): // DELETED
				{
					// The deleted column keeps its left width, but its other formatting comes from
					// cloning the result's last column.
					IColumn colFormatPrototype = leftTable.Columns[pair.Left!.Value];

					// Pairs are handled in ascending order, so each insert shifts later columns
					// right. Example: the right columns are A,C and the alignment is [A-A, B-null,
					// C-C]. Inserting at index 1 gives A,new,C, which matches the alignment
					// positions.
					IColumn newCol = rightResultTable.Columns
						.InsertClone(index, rightResultTable.Columns[^1], cloneRows: false)
						.First();

					newCol.Width = colFormatPrototype.Width;

					registry.AddCol(rightResultTable, index, EditEvent.Revision.Delete);
					break;
				}
				case (null, not null): // ADDED
					registry.AddCol(rightResultTable, index, EditEvent.Revision.Insert);
					break;
			}
		}

		// ADDED / DELETED Rows
		foreach ((AlignmentPair pair, int index) in rowAlignments.Indexed())
		{
			switch (pair.Left, pair.Right)
			{
				case (not null, null): // DELETED
					{
						// Rows use the same ascending insert scheme as columns, cloning the last
						// row without its column data.
						rightResultTable.Rows
							.InsertClone(index, rightResultTable.Rows[^1], cloneCols: false);

						registry.AddRow(rightResultTable, index, EditEvent.Revision.Delete);
						break;
					}
				case (null, not null): // ADDED
					registry.AddRow(rightResultTable, index, EditEvent.Revision.Insert);
					break;
			}
		}

		// For each cell determine the change type
		IEnumerable<(CellRef? LeftCellRefAfterRestructuring,
			CellRef? RightCellRefAfterRestructuring,
			CellRef ResultCellRef)> cellRefPair = GetCellRefsAfterRestructuring(rowAlignments, colAlignments);

		foreach ((CellRef? leftPos, CellRef? rightPos, CellRef resultPos) in cellRefPair)
		{
			// The table indexers take the column first and then the row.
			ICell? leftCell = leftPos is not null ? leftTable[leftPos.ColIndex, leftPos.RowIndex] : null;
			ICell resultCell = rightResultTable[resultPos.ColIndex, resultPos.RowIndex];

			switch (leftPos, rightPos)
			{
				// This happens where a left-only row crosses a right-only column, or the other way
				// round.
				case (null, null):
					continue; // this cell doesn't exist in either table

				case (null, not null):
					// ADDED 
					resultCell.CellFormat.FillFormat.SetShading(_config.MarkupSettings.TextInsertion.TextColor, alpha: 0.2f);
					resultCell.TextFrame.FormatText(_config.MarkupSettings.TextInsertion);
					continue;

				// The result cell is found by its grid position, so its text is compared against
				// the left cell's text.
				case (not null, not null):
					// MODIFIED
					_textFrameComparer.Compare(leftCell!.TextFrame, resultCell.TextFrame, registry);
					continue;

				case (not null, null):
					// DELETED
					resultCell.CellFormat.FillFormat.SetShading(_config.MarkupSettings.TextDeletion.TextColor, alpha: 0.2f);
					// The deleted cell's text is copied from the left cell before the deletion
					// formatting is applied.
					resultCell.TextFrame.CopyFrom(leftCell!.TextFrame);
					resultCell.TextFrame.FormatText(_config.MarkupSettings.TextDeletion);
					continue;
			}
		}
	}

	/// <summary>
	/// Yields every row×column pair of the aligned grid. The left and right references are non-null
	/// only when both the row and the column have an index on that side; the third element is the
	/// grid position itself.
	/// </summary>
	private static IEnumerable<(CellRef?, CellRef?, CellRef)> GetCellRefsAfterRestructuring(
		IEnumerable<AlignmentPair> rowAlignments,
		IEnumerable<AlignmentPair> colAlignments)
	{
		// Synthesize a new table that has all additions and deletions included.
		// Basically, the right table, but without the edit annotations so we can detect which cells
		// are modified, deleted or added.
		foreach (((AlignmentPair rowVal, int rowIndex), (AlignmentPair colVal, int colIndex)) in
			rowAlignments.SelectWithIndex().Product(colAlignments.SelectWithIndex()))
		{
			CellRef? leftCellRef =
				rowVal.Left is not null && colVal.Left is not null
					? new CellRef(rowVal.Left.Value, colVal.Left.Value)
					: null;
			CellRef? resultCellRef =
				rowVal.Right is not null && colVal.Right is not null
					? new CellRef(rowVal.Right.Value, colVal.Right.Value)
					: null;
			CellRef thisCellRef =
				new CellRef(rowIndex, colIndex);

			yield return (leftCellRef, resultCellRef, thisCellRef);
		}
	}


	private record CellRef(int RowIndex, int ColIndex);
}
