/*
 * Base record for replacement style properties holding one string. It writes the element through
 * the shared string converter and adds Value to the printing, hashing and equality inherited from
 * ReplacementProperty.
 */
using System.Text;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

public abstract record StringReplacementProperty(XName XName, string Value) : ReplacementProperty(XName)
{
    protected override Type EqualityContract => typeof(StringReplacementProperty);

    public override XElement ToXElement() => Conversions.ToCtString(XName, Value);

    public override string ToString()
    {
        StringBuilder builder = new();
        builder.Append("StringReplacementProperty");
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
        // A null Value appends nothing, so it prints as "Value = " with no text after it.
        builder.Append(this.Value);
        return true;
    }

    /// <summary>
    /// The default string comparer hashes a null Value as 0, so for null the result is baseHash *
    /// -1521134295.
    /// </summary>
    public override int GetHashCode() =>
        base.GetHashCode() * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.Value);

    /// <summary>
    /// String == compares ordinally and is case-sensitive, so "Heading1" and "heading1" are not
    /// equal.
    /// </summary>
    public virtual bool Equals(StringReplacementProperty? other) =>
        ReferenceEquals(this, other) || base.Equals(other) && this.Value == other.Value;
}
