using System;
using System.Text;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;


namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
/// Represents whether or not this SdtPr element and its parent should be
/// considered a central, long lasting piece of the document, or if it is
/// considered a temporary addition to the document.
/// </summary>
public sealed record SdtTemporary(bool Value) : CtOnOff(XNames.W.temporary, Value)
{
    /// <summary>
    /// Comparing against this type keeps a SdtTemporary from equaling another CtOnOff record that
    /// holds the same bool.
    /// </summary>
    protected override Type EqualityContract => typeof(SdtTemporary);

    /// <summary>
    /// Create a <see cref="SdtTemporary"/> setting from an <see cref="IReadOnlyXElement"/>.
    /// </summary>
    /// <param name="element"><see cref="IReadOnlyXElement"/> containing <see cref="SdtTemporary"/> setting.</param>
    /// <returns><see cref="SdtTemporary"/> setting.</returns>
    public static SdtTemporary From(IReadOnlyXElement element)
    {
        return new SdtTemporary(
            // NOTE: While it would be better practice to use a boolean pattern-match here,
            // I am opting to avoid the code structure change (e.g. if xxx is not xxx { return xxx'), ...)
            Conversions.CtOnOffToBool(element)!.Value
        );
    }

    /// <inheritdoc />
    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.Append("SdtTemporary");
        builder.Append(" { ");
        // PrintMembers returns true only when it wrote members, so the extra space before the
        // closing brace appears only then, giving e.g. "SdtTemporary { Value = True }".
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
    public bool Equals(SdtTemporary? other)
    {
        // The reference check is a shortcut for the same instance; value comparison, including the
        // type contract, happens in the base.
        return ReferenceEquals(this, other) ||
               base.Equals(other);
    }

    /// <summary>
    /// Copy constructor used by with-expressions; it must stay private because the record is
    /// sealed.
    /// </summary>
    private SdtTemporary(SdtTemporary original) : base(original)
    {
    }

    /// <inheritdoc />
    public void Deconstruct(out bool Value)
    {
        Value = this.Value;
    }
}
