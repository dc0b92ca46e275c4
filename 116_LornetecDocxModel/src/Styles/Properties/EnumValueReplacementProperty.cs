/*
 * Generic base record for replacement style properties that store one struct value, typically an
 * enum, in a w:val attribute. It writes the element from XName plus that attribute, and it adds
 * Value to printing, hashing and equality, using EqualityComparer<T>.Default so that any struct
 * type works.
 */
using System.Text;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

public abstract record EnumValueReplacementProperty<T>(XName XName, T Value) : ReplacementProperty(XName)
    where T : struct
{
    protected override Type EqualityContract => typeof(EnumValueReplacementProperty<T>);

    /// <summary>
    /// T is constrained to a non-nullable struct, so Value itself is never null when handed to the
    /// attribute helper.
    /// </summary>
    public override XElement ToXElement() => new(this.XName, Conversions.ToAttributeIfNotNull(XNames.W.val, this.Value));

    public override string ToString()
    {
        StringBuilder builder = new();
        builder.Append("EnumValueReplacementProperty");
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
        builder.Append("Value = ");
        // The struct's own ToString formats the value; for an enum that is the member name.
        builder.Append(this.Value.ToString());
        return true;
    }

    public override int GetHashCode() =>
        base.GetHashCode() * -1521134295 + EqualityComparer<T>.Default.GetHashCode(this.Value);

    /// <summary>
    /// The values are compared with the default comparer for T; the base comparison must also hold.
    /// </summary>
    public virtual bool Equals(EnumValueReplacementProperty<T>? other) =>
        ReferenceEquals(this, other) || base.Equals(other) && EqualityComparer<T>.Default.Equals(this.Value, other.Value);
}
