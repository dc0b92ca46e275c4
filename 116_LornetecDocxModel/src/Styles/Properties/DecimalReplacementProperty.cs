/*
 * Base record for replacement style properties whose content is one integer. It writes the element
 * through the shared decimal converter, and it extends printing, hashing and equality with Value
 * on top of the XName handled by ReplacementProperty.
 */
using System.Text;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

public abstract record DecimalReplacementProperty(XName XName, int Value) : ReplacementProperty(XName)
{
    protected override Type EqualityContract => typeof(DecimalReplacementProperty);

    public override XElement ToXElement() => Conversions.ToCtDecimal(XName, this.Value);

    public override string ToString()
    {
        StringBuilder builder = new();
        builder.Append("DecimalReplacementProperty");
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }

    /// <summary>
    /// Always returns true because Value is always written. The ", " separator goes in only when
    /// the base wrote members first.
    /// </summary>
    protected override bool PrintMembers(StringBuilder builder)
    {
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }
        builder.Append("Value = ");
        builder.Append(this.Value.ToString());
        return true;
    }

    /// <summary>
    /// For Value 5 the result is baseHash * -1521134295 + 5, since an int hashes to itself.
    /// </summary>
    public override int GetHashCode() =>
        base.GetHashCode() * -1521134295 + EqualityComparer<int>.Default.GetHashCode(this.Value);

    /// <summary>
    /// Two instances are equal only when the base comparison holds and the integers match exactly.
    /// </summary>
    public virtual bool Equals(DecimalReplacementProperty? other) =>
        ReferenceEquals(this, other) || base.Equals(other) && this.Value == other.Value;
}
