/*
 * Models a table row's properties, the w:trPr element. Properties are kept in a fixed type order
 * and serialised as children of that element in the same order.
 */
namespace Lornetec.Docx.Model.Styles.PropertyContainers;

using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

public sealed partial record TableRowProperties : StylePropertyContainer<TableRowProperties>
{
    /// <summary>
    /// Keeps the properties in this container's ordering.
    /// </summary>
    public TableRowProperties(IEnumerable<StyleProperty> properties)
        : base(Ordering, properties)
    {
    }

    /// <summary>
    /// TblCellSpacing and TblJustification also appear in the table-level orderings. Here they sit
    /// after the row-specific entries and before Hidden.
    /// </summary>
    private static readonly Ordering Ordering = new()
    {
        typeof(CnfStyle),
        typeof(DivId),
        typeof(GridBefore),
        typeof(GridAfter),
        typeof(WBefore),
        typeof(WAfter),
        typeof(CantSplit),
        typeof(TrHeight),
        typeof(TblHeader),
        typeof(TblCellSpacing),
        typeof(TblJustification),
        typeof(Hidden),
    };

    public new static TableRowProperties Empty => new(new List<StyleProperty>());

    public override bool IsEmpty => !this.Any();

    public override XElement ToXElement()
    {
        XElement element = new(XNames.W.trPr);

        // Children follow the container's iteration order. With no properties the result is an
        // empty trPr element.
        element.Add(this.Select(e => e.ToXElement()).ToArray());

        return element;
    }
}
