/*
 * Reads the column layout of WordprocessingML rows and cells. A row's grid position starts at its
 * gridBefore count and each cell advances it by its gridSpan. GetRowCells yields one ICell per
 * grid column, with placeholders for skipped and spanned columns. GetRowCellSpans yields only each
 * real cell's column range.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Docx.Compare.Codecs;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.TableDiff.Interfaces;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;
using Lornetec.Docx.Schema.XNames;

namespace Lornetec.Docx.Compare.Tables
{
    internal static class CellUtils
    {
        /// <summary>
        /// Example: gridBefore 1 and cells spanning 2 and 1 yield Blank, a Cell at column 1, a
        /// Dummy at column 2 and a Cell at column 3, then one Blank per gridAfter.
        /// </summary>
        public static IEnumerable<ICell> GetRowCells(IReadOnlyXElement row, int rowIndex, XElementCodec codec, IReadOnlyDocxPart part)
        {
            int col = 0;
            int gridBefore = GetGridBefore(row);
            col += gridBefore;
            foreach (var _ in Enumerable.Range(0, gridBefore))
                yield return BlankCell.Instance;

            Cell cell = null;
            foreach (var c in row.Elements(W.tc))
            {
                int colSpan = GetColSpan(c);
                var content = StringifyCell(c, codec, part);
                cell = Cell.From(c, rowIndex, col, colSpan, content);
                yield return cell;
                // Each extra column a span covers gets a DummyCell built from the real cell, so
                // the sequence stays at one item per grid column.
                for (int i = 1; i < colSpan; ++i)
                    yield return DummyCell.From(cell, rowIndex, col + i);
                col += colSpan;
                cell = null;
            }

            int gridAfter = GetGridAfter(row);
            foreach (var _ in Enumerable.Range(0, gridAfter))
                yield return BlankCell.Instance;
        }

        /// <summary>
        /// Ranges are half-open, so a cell at column 1 spanning 2 gives (1, 3), and trailing
        /// gridAfter columns produce no range.
        /// </summary>
        public static IEnumerable<(int, int)> GetRowCellSpans(IReadOnlyXElement row)
        {
            int col = 0;

            int gridBefore = GetGridBefore(row);
            col += gridBefore;

            foreach (var c in row.Elements(W.tc))
            {
                int colSpan = GetColSpan(c);
                int left = col;
                int right = col + colSpan;
                yield return (left, right);
                col += colSpan;
            }
        }

        /// <summary>
        /// Returns null without vMerge, the val attribute when present, and "continue" when vMerge
        /// has no val.
        /// </summary>
        public static string GetVMerge(IReadOnlyXElement cell)
        {
            Assert.That(cell.Name == W.tc, "cell.Name == W.tc");

            var vMerge = cell.Element(W.tcPr)?.Element(W.vMerge);
            if (vMerge == null)
                return null;
            return vMerge.Attribute(W.val)?.Value ?? "continue";
        }

        public static int GetColSpan(IReadOnlyXElement cell)
        {
            var gridSpan =
                cell.Element(W.tcPr)?.Element(W.gridSpan)?.Attribute(W.val)?.Value;
            if (gridSpan != null)
                return int.Parse(gridSpan, CultureInfo.InvariantCulture);
            return 1;
        }

        /// <summary>
        /// A missing trPr, gridBefore or val means no skipped columns.
        /// </summary>
        public static int GetGridBefore(IReadOnlyXElement row)
        {
            var gridBefore =
                row.Element(W.trPr)
                    ?.Element(W.gridBefore)
                    ?.Attribute(W.val)
                    ?.Value;
            if (gridBefore != null)
                return int.Parse(gridBefore, CultureInfo.InvariantCulture);
            return 0;
        }

        public static int GetGridAfter(IReadOnlyXElement row)
        {
            var gridAfter =
                row.Element(W.trPr)
                    ?.Element(W.gridAfter)
                    ?.Attribute(W.val)
                    ?.Value;
            if (gridAfter != null)
                return int.Parse(gridAfter, CultureInfo.InvariantCulture);
            return 0;
        }

        private static string StringifyCell(
            IReadOnlyXElement cell,
            XElementCodec codec,
            IReadOnlyDocxPart part)
        {
            // Works on a clone so the source cell keeps its tcPr, and dropping tcPr keeps cell
            // properties such as spans and merges out of the content string, which joins the
            // values of the encoded atoms.
            var toCompare = cell.Clone();
            toCompare.Element(W.tcPr)?.Remove();
            return codec.Encode(toCompare, part).Select(a => a.Value).StringConcat();
        }
    }
}
