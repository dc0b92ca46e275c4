/*
 * Works out how many columns a cell at a given row and column of a table diff result should span,
 * checking both the left and right cell grids.
 */
using System;
using Lornetec.Html.Compare.Comparison.Tables.Adapter;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.TableDiff;
using Lornetec.TableDiff.Interfaces;

namespace Lornetec.Html.Compare.Comparison.Tables
{
    internal static class ColSpanCalculator
    {
        /// <summary>
        /// When both sides hold a real cell here, the smaller span wins; with one, that side's span
        /// is used; with neither, the span is 1.
        /// </summary>
        public static int GetEffectiveColSpan(DiffTableResult result, int rIx, int cIx)
        {
            var rightColSpan = (result.RightCells[rIx, cIx] as TableCell) is not null
                ? GetEffectiveColSpan(rIx, cIx, result.RightCells, result.LeftCells)
                : (int?)null;

            var leftColSpan = (result.LeftCells[rIx, cIx] as TableCell) is not null
                ? GetEffectiveColSpan(rIx, cIx, result.LeftCells, result.RightCells)
                : (int?)null;

            return leftColSpan.HasValue && rightColSpan.HasValue ? Math.Min(leftColSpan.Value, rightColSpan.Value) :
            rightColSpan ?? leftColSpan ?? 1;
        }
        
        /// <summary>
        /// Walks right from the cell until the row ends or a real cell appears. It also stops at an
        /// empty slot past the declared span where the other side has a cell. Example: ColSpan 2 at
        /// column 0 in row [cell, dummy, null, X] returns 2 if the other side has a cell in column
        /// 2, otherwise 3.
        /// </summary>
        private static int GetEffectiveColSpan(
            int rIx,
            int cIx,
            CellArray<ICell> cells,
            CellArray<ICell> otherSide)
        {
            var item = (cells[rIx, cIx] as TableCell).AssertNotNull();

            int result = 0;
            int rest = cIx;
            int colSpan = item.ColSpan - 1;
            while (true)
            {
                result++;
                rest++;
                if (rest == cells.ColCount)
                {
                    // can't span more
                    return result;
                }

                var nextCell = cells[rIx, rest];
                switch (nextCell)
                {
                    case TableDummyCell:
                        colSpan--;
                        break;

                    case null 
                        when colSpan <= 0 && otherSide[rIx, rest] != null:
                        // looks like they were merged on purpose, see no further
                        return result;

                    case null:
                        break;

                    default:
                        return result;
                }
            }
        }
        
    }
}
