using System.Collections.Generic;
using System.Linq;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Pptx.Redline.Comparison
{
    /// <summary>
    ///     An immutable struct representing a box of merged cells within a table.
    /// </summary>
    /// <param name="TopLeft">Reference to the merged cells' topmost-leftmost cell</param>
    /// <param name="BottomRight">Reference to the merged cells' bottom-most rightmost cell</param>
    internal readonly record struct MergedCellGroup(CellRef TopLeft, CellRef BottomRight)
    {
        /// <summary>
        /// Both corners are inclusive, so equal columns give width 1.
        /// </summary>
        public int Width => (BottomRight.Col - TopLeft.Col) + 1;
        public int Height => (BottomRight.Row - TopLeft.Row) + 1;

        public override string ToString()
        {
            return $"CellBox[[{TopLeft.Row}, {TopLeft.Col}], [{BottomRight.Row}, {BottomRight.Col}]";
        }

        /// <summary>
        ///     This converts a `MergedCellGroup` to a set of `CellRef`s
        /// </summary>
        public IEnumerable<CellRef> GetReferences()
        {
            // A BottomRight above or left of TopLeft gives a negative count, which
            // Enumerable.Range rejects.
            return Enumerable.Range(TopLeft.Row, Height)
                             .Product(Enumerable.Range(TopLeft.Col, Width))
                             .Select(p => new CellRef(p.Item1, p.Item2));
        }
    }
}
