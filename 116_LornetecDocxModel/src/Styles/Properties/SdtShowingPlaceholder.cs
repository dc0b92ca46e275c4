using System;
using System.Text;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;


namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
/// Represents whether or not the document is displaying the content of the structured document tag.
/// </summary>
public sealed record SdtShowingPlaceholder(bool Value) : CtOnOff(XNames.W.showingPlcHdr, Value)
{
    /// <summary>
    /// Comparing against this type keeps a SdtShowingPlaceholder from equaling another CtOnOff
    /// record that holds the same bool.
    /// </summary>
    protected override Type EqualityContract => typeof(SdtShowingPlaceholder);

    /// <summary>
    /// Create a <see cref="SdtShowingPlaceholder"/> setting from an <see cref="IReadOnlyXElement"/>.
    /// </summary>
    /// <param name="element"><see cref="IReadOnlyXElement"/> containing <see cref="SdtShowingPlaceholder"/> setting.</param>
    /// <returns><see cref="SdtShowingPlaceholder"/> setting.</returns>
    public static SdtShowingPlaceholder From(IReadOnlyXElement element)
    {
        return new SdtShowingPlaceholder(
            // NOTE: While it would be better practice to use a boolean pattern-match here,
            // I am opting to avoid the code structure change (e.g. if xxx is not xxx { return xxx'), ...)
            Conversions.CtOnOffToBool(element)!.Value
        );
    }

    /// <inheritdoc />
    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.Append("SdtShowingPlaceholder");
        builder.Append(" { ");
        // The space before the closing brace is added only when members were written, e.g.
        // "SdtShowingPlaceholder { Value = False }".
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
    public bool Equals(SdtShowingPlaceholder? other)
    {
        // The reference check short-circuits the same instance; the base performs the value and
        // type comparison.
        return ReferenceEquals(this, other) ||
               base.Equals(other);
    }

    /// <summary>
    /// Copy constructor used by with-expressions; private because the record is sealed.
    /// </summary>
    private SdtShowingPlaceholder(SdtShowingPlaceholder original) : base(original)
    {
    }

    /// <inheritdoc />
    public void Deconstruct(out bool Value)
    {
        Value = this.Value;
    }
}
