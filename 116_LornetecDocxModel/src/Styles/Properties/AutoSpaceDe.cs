/*
 * Models the autoSpaceDE on/off style property as a sealed record around one boolean. Parsing goes
 * through the shared on/off converter; serialization, replacement merging, equality and hashing
 * are inherited unchanged from OnOffReplacementProperty.
 */
using System.Text;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

public sealed record AutoSpaceDe(bool Value) : OnOffReplacementProperty(XNames.W.autoSpaceDE, Value)
{
    protected override Type EqualityContract => typeof(AutoSpaceDe);

    /// <summary>
    /// Reading .Value means the element must convert to a value; an empty result stops
    /// construction.
    /// </summary>
    public static new AutoSpaceDe From(IReadOnlyXElement element) =>
        new(Conversions.CtOnOffToBool(element)!.Value);

    public override string ToString()
    {
        StringBuilder builder = new();
        // The type name printed here is "AutoSpaceDe", not the XML spelling autoSpaceDE.
        builder.Append("AutoSpaceDe");
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }

    protected override bool PrintMembers(StringBuilder builder) => base.PrintMembers(builder);

    public override int GetHashCode() => base.GetHashCode();

    public bool Equals(AutoSpaceDe? other) => 
        ReferenceEquals(this, other) || base.Equals(other);
}
