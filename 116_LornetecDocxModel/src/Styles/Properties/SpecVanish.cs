using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
/// Spec Vanish.
/// </summary>
public sealed partial record SpecVanish : OnOffReplacementProperty
{
    /// <summary>
    /// Builds the property for XNames.W.specVanish.
    /// </summary>
    public SpecVanish(bool val)
        : base(XNames.W.specVanish, val)
    {
    }

    /// <inheritdoc/>
    protected override Type EqualityContract => typeof(SpecVanish);

    /// <summary>
    /// Gets the Attribute from <paramref name="element"/>.
    /// </summary>
    /// <param name="element">Element.</param>
    /// <returns>Attribute.</returns>
    public static SpecVanish From(IReadOnlyXElement element)
        => new SpecVanish(val: Parsers.Conversions.CtOnOffToBool(element)!.Value);

    /// <inheritdoc/>
    public override string ToString()
    {
        // Prints as "SpecVanish { ... }". The space after the members is added only when
        // PrintMembers returns true.
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        stringBuilder.Append("SpecVanish");
        stringBuilder.Append(" { ");
        if (PrintMembers(stringBuilder))
        {
            stringBuilder.Append(' ');
        }

        stringBuilder.Append('}');
        return stringBuilder.ToString();
    }

    /// <inheritdoc/>
    protected override bool PrintMembers(System.Text.StringBuilder builder)
        => base.PrintMembers(builder);

    /// <inheritdoc/>
    public override int GetHashCode()
        => base.GetHashCode();

    /// <inheritdoc/>
    public bool Equals(SpecVanish? other)
        => ReferenceEquals(this, other) || base.Equals(other);

    /// <summary>
    /// Copy constructor for 'with'. Only base state exists.
    /// </summary>
    private SpecVanish(SpecVanish original)
        : base(original)
    {
    }

    /// <summary>
    /// Provides destructuring ability.
    /// </summary>
    /// <paramref name="Value">Value.</paramref>
    public void Deconstruct(out bool Value)
    {
        // Exposes the base bool for deconstruction.
        Value = this.Value;
    }
}
