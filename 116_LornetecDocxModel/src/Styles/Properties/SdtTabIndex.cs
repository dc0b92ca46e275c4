using System;
using System.Text;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;


namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
/// Represents the order to tab through the content blocks in this document.
/// </summary>
public sealed record SdtTabIndex(int Value) : CtDecimal(XNames.W.tabIndex, Value)
{
    /// <summary>
    /// Comparing against this type keeps a SdtTabIndex from equaling a SdtLabel that holds the same
    /// number.
    /// </summary>
    protected override Type EqualityContract => typeof(SdtTabIndex);

    /// <summary>
    /// Create a <see cref="SdtTabIndex"/> setting from an <see cref="IReadOnlyXElement"/>.
    /// </summary>
    /// <param name="element"><see cref="IReadOnlyXElement"/> containing <see cref="SdtTabIndex"/> setting.</param>
    /// <returns><see cref="SdtTabIndex"/> setting.</returns>
    public static SdtTabIndex From(IReadOnlyXElement element)
    {
        return new SdtTabIndex(
            // NOTE: While it would be better practice to use a pattern-match here,
            // I am opting to avoid the code structure change (e.g. if xxx is not xxx { return xxx'), ...)
            Conversions.FromCtDecimal(element)!.Value
        );
    }

    /// <inheritdoc />
    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.Append("SdtTabIndex");
        builder.Append(" { ");
        // The trailing space is added only when members were written, e.g. "SdtTabIndex { Value =
        // 2 }".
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
    public bool Equals(SdtTabIndex? other)
    {
        // The reference check short-circuits the same instance; the base compares value and type.
        return ReferenceEquals(this, other) ||
               base.Equals(other);
    }

    /// <summary>
    /// Copy constructor used by with-expressions; private because the record is sealed.
    /// </summary>
    private SdtTabIndex(SdtTabIndex original) : base(original)
    {
    }

    /// <inheritdoc />
    public void Deconstruct(out int Value)
    {
        Value = this.Value;
    }
}
