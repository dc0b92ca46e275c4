/*
 * Holds a table width made of an optional measure-or-percent and an optional width type.
 * TableWidth parses and writes the w:w and w:type attributes, and TableWidthReplacementProperty
 * wraps a TableWidth as a replacement style property under a caller-chosen element name. The
 * subclass declares its constructor, property and Deconstruct explicitly but gives the same shape
 * as a positional record.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

public sealed record TableWidth(
    IMeasureOrPercent? Width,
    TableWidthType? Type)
{
    /// <summary>
    /// Returns null only for a null element; otherwise a TableWidth is built even if both
    /// attributes are missing. Each attribute is parsed on its own, and either field may come back
    /// null.
    /// </summary>
    [return: NotNullIfNotNull(nameof(element))]
    public static TableWidth? From(IReadOnlyXElement? element) => element is null ? null : new(
        Width: Conversions.ParseMeasureOrPercent(element.Attribute(XNames.W.w)),
        Type: Conversions.ParseEnumOrNull<TableWidthType>(element.Attribute(XNames.W.type))
    );

    /// <summary>
    /// The element name comes from the caller, so one TableWidth shape can be written under any
    /// table-width element. Each attribute goes through the if-not-null helper.
    /// </summary>
    public XElement ToXElement(XName name) => new(name,
        Conversions.ToAttributeIfNotNull(XNames.W.w, this.Width),
        Conversions.ToAttributeIfNotNull(XNames.W.type, this.Type));


    public override string ToString()
    {
        StringBuilder builder = new();
        builder.Append("TableWidth");
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }

    /// <summary>
    /// The record is sealed, so this member is private and not virtual. A null Type prints as empty
    /// text after "Type = ".
    /// </summary>
    bool PrintMembers(StringBuilder builder)
    {
        builder.Append("Width = ");
        builder.Append(this.Width);
        builder.Append(", Type = ");
        builder.Append(this.Type.ToString());
        return true;
    }
}

public abstract record TableWidthReplacementProperty : ReplacementProperty
{
    /// <summary>
    /// Width is stored through the init property, which keeps with-expressions and Deconstruct
    /// working as they would for a positional parameter.
    /// </summary>
    protected TableWidthReplacementProperty(XName XName, TableWidth? Width) : base(XName)
    {
        this.Width = Width;
    }

    protected override Type EqualityContract => typeof(TableWidthReplacementProperty);

    public TableWidth? Width { get; init; }

    public override XElement ToXElement() => this.Width.ToXElement(this.XName);

    public override string ToString()
    {
        StringBuilder builder = new();
        builder.Append("TableWidthReplacementProperty");
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }

    protected override bool PrintMembers(StringBuilder builder)
    {
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }
        builder.Append("Width = ");
        builder.Append(this.Width);
        return true;
    }

    /// <summary>
    /// The `!` only quiets the nullable warning: the default comparer hashes a null Width as 0.
    /// </summary>
    public override int GetHashCode() =>
        base.GetHashCode() * -1521134295 + EqualityComparer<TableWidth?>.Default.GetHashCode(this.Width!);

    /// <summary>
    /// Width is compared with ==, which for the TableWidth record compares Width and Type member by
    /// member.
    /// </summary>
    public virtual bool Equals(TableWidthReplacementProperty? other) =>
        ReferenceEquals(this, other) || base.Equals(other) && this.Width == other.Width;

    /// <summary>
    /// Lets `var (name, width) = property` work, returning XName and Width in constructor order.
    /// </summary>
    public void Deconstruct(out XName XName, out TableWidth? Width)
    {
        XName = this.XName;
        Width = this.Width;
    }
}
