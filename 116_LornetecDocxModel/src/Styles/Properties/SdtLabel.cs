using System;
using System.Text;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;


namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
/// Represents an ID marker that is used to match up this content block with
/// common or related data.
/// </summary>
public sealed record SdtLabel(int Value) : CtDecimal(XNames.W.label, Value)
{
    /// <summary>
    /// Comparing against this type keeps a SdtLabel from equaling a SdtTabIndex or another
    /// CtDecimal record with the same number.
    /// </summary>
    protected override Type EqualityContract => typeof(SdtLabel);

    /// <summary>
    /// Create a <see cref="SdtLabel"/> setting from an <see cref="IReadOnlyXElement"/>.
    /// </summary>
    /// <param name="element"><see cref="IReadOnlyXElement"/> containing <see cref="SdtLabel"/> setting.</param>
    /// <returns><see cref="SdtLabel"/> setting.</returns>
    public static SdtLabel From(IReadOnlyXElement element)
    {
        return new SdtLabel(
            // NOTE: While it would be better practice to use a pattern-match here,
            // I am opting to avoid the code structure change (e.g. if xxx is not xxx { return xxx'), ...)
            Conversions.FromCtDecimal(element)!.Value
        );
    }

    /// <inheritdoc />
    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.Append("SdtLabel");
        builder.Append(" { ");
        // The trailing space is added only when members were written, e.g. "SdtLabel { Value = 5
        // }".
        if (PrintMembers(builder))
            builder.Append(' ');
        builder.Append('}');
        return builder.ToString();
    }

    /// <inheritdoc />
    protected override bool PrintMembers(StringBuilder builder)
    {
        return base.PrintMembers(builder);
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    /// <inheritdoc />
    public bool Equals(SdtLabel? other)
    {
        // The reference check short-circuits the same instance; the base compares value and type.
        return ReferenceEquals(this, other) ||
               base.Equals(other);
    }

    /// <summary>
    /// Copy constructor used by with-expressions; private because the record is sealed.
    /// </summary>
    private SdtLabel(SdtLabel original) : base(original)
    {
    }

    /// <inheritdoc />
    public void Deconstruct(out int Value)
    {
        Value = this.Value;
    }
}
