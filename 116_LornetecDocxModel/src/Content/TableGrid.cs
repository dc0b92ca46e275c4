/*
 * Holds a table's column widths and renders them as w:tblGrid, optionally followed by a
 * w:tblGridChange that holds the prior grid.
 */
using System.Linq;
using Lornetec.Docx.Model.Extensions;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Utilities.NetStandard.Chars;
using Lornetec.Xml;
using System.Collections.Generic;
using Lornetec.Docx.Schema;

namespace Lornetec.Docx.Model.Content;

public class TableGrid
{
    private readonly IReadOnlyList<int> columnsWidths;

    private readonly TableGrid? previousGrid;

    public TableGrid(IEnumerable<int> columnWidths)
    {
        // A List argument is kept as is, not copied, so later edits to that list show through
        // ColumnsWidths.
        columnsWidths = columnWidths as List<int> ?? columnWidths.ToList ();
    }

    public IReadOnlyList<int> ColumnsWidths
    {
        get => columnsWidths;
    }
    
    public TableGrid? PreviousGrid
    {
        get => previousGrid;
        init => previousGrid = value;
    }
    
    public XElement ToXElement()
    {
        var columns = ColumnsWidths.Select(c => new XElement(XNames.W.gridCol, new XAttribute(XNames.W.w, c)));

        // Widths [2000, 3000] give two gridCol elements with w 2000 and 3000; a PreviousGrid is
        // rendered recursively inside tblGridChange under a random id.
        var changes = PreviousGrid == null ?
            null :
            new XElement(
                XNames.W.tblGridChange,
                new XAttribute(XNames.W.id, new System.Random().Next()),
                PreviousGrid.ToXElement());

        return new XElement(
            XNames.W.tblGrid,
             columns.ToArray(),
             changes);
    }
}
