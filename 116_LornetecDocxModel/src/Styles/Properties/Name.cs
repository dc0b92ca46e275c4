/*
 * Models the w:name style property as a sealed record around one string. From reads the string
 * through the shared converter, and output, replacement merging, equality and hashing come from
 * StringReplacementProperty.
 */
using System.Text;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

public sealed record Name(string Value) : StringReplacementProperty(XNames.W.name, Value)
{
    protected override Type EqualityContract => typeof(Name);

    /// <summary>
    /// No null check is made on element; all conversion is left to FromCtString.
    /// </summary>
    public static new Name From(IReadOnlyXElement element) => new(Conversions.FromCtString(element));

    public override string ToString()
    {
        StringBuilder builder = new();
        builder.Append("Name");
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

    /// <summary>
    /// Adds no members, so this is equal exactly when the StringReplacementProperty comparison says
    /// so.
    /// </summary>
    public bool Equals(Name? other) =>
        ReferenceEquals(this, other) || base.Equals(other);
}
