/*
 * Holds a table cell's style properties in a fixed order and writes them as the children of a tcPr
 * element. Equality, hashing and string output reuse the generic container's versions and add no
 * members of their own.
 */
using System.Linq;
using System.Text;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.PropertyContainers;

public sealed partial record TableCellProperties : StylePropertyContainer<TableCellProperties>
{
    /// <summary>
    /// Keeps the properties in this container's ordering.
    /// </summary>
    public TableCellProperties(IEnumerable<StyleProperty> properties)
        : base(sOrdering, properties)
    {
    }

    /// <summary>
    /// The order in which the property types are kept and then emitted by ToXElement.
    /// </summary>
    private static readonly Ordering sOrdering = new()
    {
        typeof(CnfStyle), typeof(TcWidth), typeof(GridSpan),
        typeof(HMerge), typeof(VMerge), typeof(TcBorders), typeof(Shd), typeof(NoWrap), typeof(TcMar),
        typeof(TextDirection), typeof(TcFitText), typeof(VAlign), typeof(HideMark), typeof(Headers)
    };

    /// <summary>
    /// Builds a new empty instance on every access instead of returning a shared one.
    /// </summary>
    public static TableCellProperties Empty => new([]);

    public override bool IsEmpty => !this.Any();

    /// <summary>
    /// With no properties, the result is an empty tcPr element.
    /// </summary>
    public override XElement ToXElement()
    {
        var result = new XElement(XNames.W.tcPr);
        result.Add(this.Select(e => e.ToXElement()).ToArray<object>());
        return result;
    }

    public override string ToString()
    {
        StringBuilder builder = new();

        builder.Append(nameof(TableCellProperties));
        builder.Append(" { ");
        // An empty container prints "TableCellProperties { IsEmpty = True }", since the base
        // always writes IsEmpty and returns true.
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');
        return builder.ToString();
    }

    protected override bool PrintMembers(StringBuilder builder)
    {
        return base.PrintMembers(builder);
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    public bool Equals(TableCellProperties? other)
        => ReferenceEquals(this, other) || base.Equals(other);
}
