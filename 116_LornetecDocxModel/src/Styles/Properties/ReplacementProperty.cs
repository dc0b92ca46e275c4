/*
 * Defines the merge rule shared by every replacement style property. When a property is merged
 * with another of the same kind, the incoming one wins completely and nothing is combined.
 */
using System.Text;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

public abstract record ReplacementProperty(XName XName) : StyleProperty(XName)
{
    protected override Type EqualityContract => typeof(ReplacementProperty);

    /// <summary>
    /// Returns other unchanged: the later property replaces this one whole. Neither instance is
    /// modified, and this is dropped.
    /// </summary>
    internal override StyleProperty Merge(StyleProperty other) => other;

    public override string ToString()
    {
        StringBuilder builder = new();
        builder.Append("ReplacementProperty");
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }

    /// <summary>
    /// Adds no members of its own; the base prints XName.
    /// </summary>
    protected override bool PrintMembers(StringBuilder builder) => base.PrintMembers(builder);

    public override int GetHashCode() => base.GetHashCode();

    public virtual bool Equals(ReplacementProperty? other) =>
        ReferenceEquals(this, other) || base.Equals(other);
}
