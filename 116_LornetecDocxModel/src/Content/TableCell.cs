/*
 * Models a table cell whose properties come from a Style of TableCellProperties and whose children
 * are block content, and renders it as a single w:tc element. ToXElement writes tcPr only when the
 * style is non-empty or a revision is set, then appends each child's XML in order. Clone goes
 * through the copy constructor, while CloneWithoutChildren keeps only the style.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Lornetec.Docx.Schema;
using Lornetec.Docx.Model.Styles;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content;

public class TableCell : RevisableDocxContentContainer<TableCell>, IBlockContent
{
    private Style<TableCellProperties> style;

    public TableCell()
    {
        // Starting with an empty style lets ToXElement read Style.IsEmpty without a null check.
        style = new Style<TableCellProperties> {Properties = TableCellProperties.Empty};
    }

    public TableCell(IEnumerable<IDocxContent> content)
    {
        style = new Style<TableCellProperties> {Properties = TableCellProperties.Empty};
        Add(content);
    }

    public TableCell(TableCell other) : base(other)
    {
        style = new Style<TableCellProperties> {Properties = TableCellProperties.Empty};
        Style = other.Style;
    }

    /// <summary>
    /// This function is used for a workaround only
    /// </summary>
    [Obsolete ("This function is used for a workaround only")]
    public void DangerousSetRevisionNull()
    {
        base.Revision = null;
    }
    
    public Style<TableCellProperties> Style
    {
        get => style;
        set => style = value;
    }
    
    public TableCell WithStyle(Style<TableCellProperties> style)
    {
        // A null argument falls back to an empty style instead of being stored.
        this.style = style ?? new Style<TableCellProperties> {Properties = TableCellProperties.Empty};
        return this;
    }

    public override IEnumerable<XElement> ToXElement(IModelPartContext part)
    {
        var prlNode = Style.IsEmpty ? null : Style.ToXElement ();
        // Insert the revision into the prlNode
        if (Revision != null)
        {
            // A revision with no cell style still needs a tcPr to sit in, so an empty one is
            // created, and InsertInWmlOrder places the revision where the CT_TcPr schema order
            // puts it.
            prlNode ??= new XElement(XNames.W.tcPr);
            prlNode.InsertInWmlOrder(Revision.ToXElement(), XNames.W.CT_TcPr);
        }

        var content = (
            from e in Elements()
            from xe in e.ToXElement(part)
            select (object)xe).ToArray();

        yield return new XElement(
			XNames.W.tc,
			prlNode,
			content
			);
	}

    public override DocxContent Clone() => new TableCell(this);

    public override DocxContentContainer CloneWithoutChildren() => new TableCell().WithStyle(Style);
}
