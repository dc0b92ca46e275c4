/*
 * Base record for replacement style properties that point to a package relationship. It writes an
 * element named XName whose only attribute is r:id, taken from the RelationshipId, and it adds Id
 * to the printing, hashing and equality inherited from ReplacementProperty.
 */
using System.Text;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

public abstract record RelationshipReplacementProperty(XName XName, RelationshipId Id) : ReplacementProperty(XName)
{
    protected override Type EqualityContract => typeof(RelationshipReplacementProperty);

    /// <summary>
    /// Only the inner Id string of the RelationshipId reaches the XML; the attribute lives in the
    /// relationships namespace, not the main w namespace.
    /// </summary>
    public override XElement ToXElement() => new(this.XName, new XAttribute(XNames.R.id, this.Id.Id));

    public override string ToString()
    {
        StringBuilder builder = new();
        builder.Append("RelationshipReplacementProperty");
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }

    /// <summary>
    /// Always returns true, since Id is always written after an optional ", " separator.
    /// </summary>
    protected override bool PrintMembers(StringBuilder builder)
    {
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }
        builder.Append("Id = ");
        builder.Append(this.Id);
        return true;
    }

    public override int GetHashCode() =>
        base.GetHashCode() * -1521134295 + EqualityComparer<RelationshipId>.Default.GetHashCode(this.Id);

    /// <summary>
    /// Ids are compared through RelationshipId's default comparer, together with the base
    /// comparison of the XName.
    /// </summary>
    public virtual bool Equals(RelationshipReplacementProperty? other) =>
        ReferenceEquals(this, other) || base.Equals(other) && EqualityComparer<RelationshipId>.Default.Equals(this.Id, other.Id);
}
