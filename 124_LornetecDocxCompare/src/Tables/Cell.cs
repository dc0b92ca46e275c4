/*
 * Represents one table cell for the table diff as an unchangeable record. It holds the wrapped
 * w:tc element (or null), its row and column position, its column span and its text content.
 * Instances are built through From, which asserts the element is null or a w:tc.
 */
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Tables;

internal class Cell : Lornetec.TableDiff.Interfaces.ICell
{
    /// <summary>
    ///     Use <see cref="From" />.
    /// </summary>
    protected Cell(IReadOnlyXElement? element, int rowIndex, int colIndex, int colSpan, string content)
    {
        XElement = element;
        RowIndex = rowIndex;
        ColIndex = colIndex;
        ColSpan = colSpan;
        Content = content;
    }

    public int RowIndex { get; }

    public int ColIndex { get; }

    public int ColSpan { get; }

    public string Content { get; }

    /// <summary>
    ///     The actual <see cref="IReadOnlyXElement" /> which this cell is representing.
    /// </summary>
    public IReadOnlyXElement XElement { get; }

    public static Cell From(IReadOnlyXElement? cell, int rowIndex,
        int colIndex, int colSpan, string content)
    {
        Assert.That(
            cell == null || cell.Name == XNames.W.tc,
            "cell is null || cell.Name == W.tc"
        );
        return new Cell(cell, rowIndex, colIndex, colSpan, content);
    }

    /// <summary>
    /// Content of up to two characters counts as empty. For example, an empty or two-character
    /// string gives true, and a three-character string gives false.
    /// </summary>
    public bool IsEmpty => Content.Length <= 2;
}
