/*
 * Base record for replacement style properties that carry one boolean. It writes the element
 * through the shared on/off converter and adds Value to the printing, hashing and equality
 * inherited from ReplacementProperty. Its sealed subclasses only supply the XML name and a From
 * parser.
 */
using System.Text;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

public abstract record OnOffReplacementProperty(XName XName, bool Value) : ReplacementProperty(XName)
{
    protected override Type EqualityContract => typeof(OnOffReplacementProperty);

    /// <summary>
    /// Conversion back to XML depends on Value alone, so a false property is still written as an
    /// element.
    /// </summary>
    public override XElement ToXElement() => Conversions.ToCtOnOff(XName, this.Value);

    public override string ToString()
    {
        StringBuilder builder = new();
        builder.Append("OnOffReplacementProperty");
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
        builder.Append(this.Value.ToString());
        return true;
    }

    /// <summary>
    /// A boolean hashes to 1 for true and 0 for false, so the result is baseHash * -1521134295 + 1
    /// or + 0.
    /// </summary>
    public override int GetHashCode() =>
        base.GetHashCode() * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(this.Value);

    public virtual bool Equals(OnOffReplacementProperty? other) =>
        ReferenceEquals(this, other) || base.Equals(other) && this.Value == other.Value;
}
