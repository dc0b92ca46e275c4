/*
 * Represents a cell placed at a given row and column that reuses another cell's XML element and
 * column span but has empty content, and keeps a reference to that cell as its Origin.
 */
using Lornetec.TableDiff.Interfaces;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Tables;

internal class DummyCell :
    Cell,
    IDummyCell
{
    private readonly ICell origin;

    public ICell Origin => origin;

    private DummyCell(
        ICell origin,
        IReadOnlyXElement element,
        int rowIndex,
        int colIndex,
        int colSpan,
        string content
    )
        : base(element, rowIndex, colIndex, colSpan, content)
    {
        this.origin = origin;
    }

    public static DummyCell From(
        Cell origin,
        int rowIndex,
        int colIndex
    )
    {
        return new DummyCell(
            origin,
            origin.XElement,
            rowIndex,
            colIndex,
            colSpan: origin.ColSpan,
            string.Empty
        );
    }
}
