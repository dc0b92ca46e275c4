/*
 * Models a table row with row properties, table-property exceptions and child cells, and renders
 * it as a single w:tr element. Both style slots start empty, and the With methods replace a null
 * argument with an empty style. ToXElement writes tblPrEx and trPr only when they are non-empty,
 * puts any revision mark into trPr, and then appends each child's XML. CloneWithoutChildren keeps
 * both styles but drops the children.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Schema;
using Lornetec.Docx.Model.Styles;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content;

public class TableRow : RevisableDocxContentContainer<TableRow>, IBlockContent
{
    private Style<TableRowProperties> style;
    /// <summary>
    /// Holds this row's exceptions to the table's properties; it is rendered as its own element
    /// ahead of trPr.
    /// </summary>
    private Style<TablePropertiesExclusion> styleExclusion;

    public TableRow()
    {
        style = new Style<TableRowProperties> {Properties = TableRowProperties.Empty};
        styleExclusion = new Style<TablePropertiesExclusion> {Properties = TablePropertiesExclusion.Empty};
    }

    public TableRow(IEnumerable<IDocxContent> content)
    {
        style = new Style<TableRowProperties> {Properties = TableRowProperties.Empty};
        styleExclusion = new Style<TablePropertiesExclusion> {Properties = TablePropertiesExclusion.Empty};
        Add(content);
    }

    public TableRow(TableRow other) : base(other)
    {
        style = new Style<TableRowProperties> {Properties = TableRowProperties.Empty};
        styleExclusion = new Style<TablePropertiesExclusion> {Properties = TablePropertiesExclusion.Empty};
        Style = other.Style;
        StyleExclusion = other.StyleExclusion;
    }

    public Style<TableRowProperties> Style
    {
        get => style;
        set => style = value;
    }
    
    public TableRow WithStyle(Style<TableRowProperties> style)
    {
        this.style = style ?? new Style<TableRowProperties> {Properties = TableRowProperties.Empty};

        return this;
    }

    public Style<TablePropertiesExclusion> StyleExclusion
    {
        get => styleExclusion;
        init => styleExclusion = value;
    }

    public TableRow WithStyleExclusion(Style<TablePropertiesExclusion> style)
    {
        // Changes the instance after construction, which the init-only StyleExclusion property
        // cannot do.
        this.styleExclusion = style ?? new Style<TablePropertiesExclusion> {Properties = TablePropertiesExclusion.Empty};
        return this;
    }

    public override IEnumerable<XElement> ToXElement(IModelPartContext part)
    {
        var styleNode = Style.IsEmpty ? null : Style.ToXElement ();
        var styleNodeExclusion = StyleExclusion.IsEmpty ? null : StyleExclusion.ToXElement();
        
        // Insert the revision into the styleNode
        if (Revision != null)
        {
            // A revision with no row style still needs a trPr container, so an empty one is
            // created and the revision is placed in CT_TrPr order.
            styleNode ??= new XElement(XNames.W.trPr);
            styleNode.InsertInWmlOrder(Revision.ToXElement(), XNames.W.CT_TrPr);
        }
        
        var content = (
            from p in Elements()
            from xe in p.ToXElement(part)
            select (object)xe).ToArray();

        // XElement skips null content, so an empty style adds nothing; the exclusion node comes
        // before trPr, the order the WordprocessingML row schema expects.
        yield return new XElement(
			XNames.W.tr,
            styleNodeExclusion,
            styleNode,
			content
			);
	}

    public override DocxContent Clone() => new TableRow(this);

    public override DocxContentContainer CloneWithoutChildren() => new TableRow().WithStyle(Style).WithStyleExclusion(StyleExclusion);
}
