using System.Text;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <remarks>
///     Element named <c>vMerge</c> (§17.4.85) of type <c>CT_VMerge (§17.4.86)</c>
/// </remarks>
public sealed partial record VMerge : ReplacementProperty, IEquatable<VMerge>
{
    /// <summary>
    /// Builds the property for XNames.W.vMerge.
    /// </summary>
    public VMerge(CellMergeType? Value)
        : base(XNames.W.vMerge)
    {
        this.Value = Value;
    }

    /// <summary>
    ///     The merge value.
    /// </summary>
    /// <remarks>
    ///     This corresponds to the VALUE of the 'w:val' attribute.
    ///     <para>
    ///         If the value is <c>null</c> then the MAPPING from XML to C# resulted in no match.
    ///         This could happen if the value was invalid and/or not fully implemented in this plugin.
    ///     </para>
    /// </remarks>
    public CellMergeType? Value { get; init; }

    /// <summary>
    /// An unknown or absent w:val maps to null instead of throwing, so unsupported merge values are
    /// kept as null rather than rejected.
    /// </summary>
    public static VMerge From(IReadOnlyXElement element)
        => new(element.Attribute(Schema.XNames.W.val).ParseEnumOrNull<CellMergeType>());

    /// <summary>
    /// A null Value writes a bare vMerge element with no w:val attribute, so a value that failed to
    /// parse is not written back.
    /// </summary>
    public override XElement ToXElement()
        => new(
            XName,
            Schema.XNames.W.val.ToAttributeIfNotNull(Value));

    public override string ToString()
    {
        var builder = new StringBuilder();

        builder.Append(nameof(VMerge));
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

        builder.Append(nameof(Value));
        builder.Append(" = ");
        // A null Value prints as an empty string after "Value = ", since Nullable.ToString returns
        // empty when there is no value.
        builder.Append((Value.ToString()));

        return true;
    }

    /// <summary>
    /// Combines the base hash with the nullable merge value so that equal records, including two
    /// with null, hash equally.
    /// </summary>
    public override int GetHashCode()
        => base.GetHashCode() * -1521134295 + EqualityComparer<CellMergeType?>.Default.GetHashCode(Value);

    public bool Equals(VMerge? other)
        => (object)this == other || base.Equals(other)
                                 && EqualityComparer<CellMergeType?>.Default.Equals(Value, other.Value);

    private VMerge(VMerge original)
        : base(original)
    {
        Value = original.Value;
    }

    public void Deconstruct(out CellMergeType? Value)
    {
        Value = this.Value;
    }
}
