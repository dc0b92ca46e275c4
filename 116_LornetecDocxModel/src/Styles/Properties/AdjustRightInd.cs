/*
 * Models the adjustRightInd on/off style property as a sealed record that holds one boolean. From
 * reads the element through the shared on/off converter, and writing, merging, equality and
 * hashing all come from OnOffReplacementProperty.
 */
using System.Text;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

public sealed record AdjustRightInd(bool Value) : OnOffReplacementProperty(XNames.W.adjustRightInd, Value)
{
    protected override Type EqualityContract => typeof(AdjustRightInd);

    /// <summary>
    /// The converter's result is read through .Value, so the element must yield a value or
    /// construction fails.
    /// </summary>
    public static new AdjustRightInd From(IReadOnlyXElement element) =>
        new(Conversions.CtOnOffToBool(element)!.Value);

    public override string ToString()
    {
        StringBuilder builder = new();
        builder.Append("AdjustRightInd");
        builder.Append(" { ");
        // Prints as "AdjustRightInd { ... }", with the XName and Value members written by the
        // base.
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }

    protected override bool PrintMembers(StringBuilder builder) => base.PrintMembers(builder);

    public override int GetHashCode() => base.GetHashCode();

    public bool Equals(AdjustRightInd? other) =>
        ReferenceEquals(this, other) || base.Equals(other);
}
