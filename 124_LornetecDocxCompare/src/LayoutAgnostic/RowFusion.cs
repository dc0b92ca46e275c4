using System;
using System.Collections.Generic;
using System.Linq;

using Lornetec.Xml;

namespace Lornetec.Docx.Compare.LayoutAgnostic
{
    /// <summary>
    /// Detects when a row's leading merged cells can be read as an orphan row's single
    /// text — the signal that a rendering tool carried tab-aligned cells onto one
    /// wrapping line.
    /// </summary>
    internal static class RowFusion
    {
        /// <summary>
        /// The shortest leading run of <paramref name="cells"/> (at least
        /// <paramref name="minCells"/>) whose space-joined text equals <paramref name="content"/>:
        /// the merged cells of a wrapped multi-column line.
        /// </summary>
        public static IReadOnlyList<ParagraphUnit> LeadingRun(
            IReadOnlyList<ParagraphUnit> cells, string content, int minCells)
        {
            // The join is built incrementally, so each step only appends one cell's text and one
            // separator space.
            string joined = "";
            for (int i = 0; i < cells.Count; i++)
            {
                joined = i == 0 ? cells[i].Text : joined + " " + cells[i].Text;
                // Once the joined prefix diverges, no longer run can match, so the scan stops
                // early.
                if (!content.StartsWith(joined, StringComparison.Ordinal))
                    break;

                // Equal length plus the prefix check means exact equality; the first hit is the
                // shortest qualifying run.
                if (i + 1 >= minCells && joined.Length == content.Length)
                    return cells.Take(i + 1).ToList();
            }

            // Null covers no match, a run shorter than minCells, and empty cells.
            return null;
        }
    }
}
