using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Tables;

/// <summary>
/// OOXML table grid element (tblGrid) for a given table
/// </summary>
internal class TableGrid
{
    /// <summary>
    /// The element that contains the grid information
    /// </summary>
    public IReadOnlyXElement XElement { get; }

    /// <summary>
    /// The widths for each column in twips (1440 per inch)
    /// </summary>
    public IReadOnlyList<int> ColumnWidthsInTwips { get; }

    /// <summary>
    /// The sum of all widths in the grid in twips (1440 per inch)
    /// </summary>
    public int TableWidthTwips => ColumnWidthsInTwips.Sum();

    /// <summary>
    /// Constructor. Prefer using <see cref="From"/>
    /// </summary>
    /// <param name="tblGrid">The table grid contents (optional)</param>
    /// <param name="columnWidths">The column widths in twips</param>
    private TableGrid(IReadOnlyXElement tblGrid, IEnumerable<int> columnWidths)
    {
        XElement = tblGrid;
        // The widths are copied into a read-only collection so callers cannot change the grid
        // after construction.
        ColumnWidthsInTwips = columnWidths.ToReadOnlyCollection();
    }

    /// <summary>
    /// Makes a new instance of <see cref="TableGrid"/> from the given element
    /// </summary>
    /// <param name="element">The table grid contents (optional)</param>
    public static TableGrid? From(IReadOnlyXElement? element)
    {
        // A table may omit its tblGrid, so a missing element yields no grid rather than an empty
        // one.
        if (element == null)
            return null;

        // Only a w:tblGrid element is accepted; any other element would give meaningless widths.
        Assert.That(element.Name == XNames.W.tblGrid, "element.Name == W.tblGrid");

        // One width per gridCol in document order, so the index of a width is the grid column
        // index.
        var columnWidths = GetColumnWidths(element);

        return new TableGrid(element, columnWidths);
    }

    /// <summary>
    /// Gets the column widths from the given tblGrid element
    /// </summary>
    /// <param name="element">The table grid (w:tblGrid) element being considered</param>
    /// <returns>The column widths in twips (if there are any)</returns>
    private static int[] GetColumnWidths(IReadOnlyXElement element)
        => element
            .Elements(XNames.W.gridCol)
            .Select(x => x.Attribute(XNames.W.w) == null ? 0 : Conversions.ParseTwips(x.Attribute(XNames.W.w)))
            .ToArray();
}
