using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
/// Complex Script Font Size.
/// </summary>
public sealed partial record SzCs : DecimalReplacementProperty
{
    /// <summary>
    /// Builds the property for XNames.W.szCs.
    /// </summary>
    public SzCs(int val)
        : base(XNames.W.szCs, val)
    {
    }

    /// <inheritdoc/>
    protected override Type EqualityContract => typeof(SzCs);

    /// <summary>
    /// Gets the Attribute from <paramref name="element"/>.
    /// </summary>
    /// <param name="element">Element.</param>
    /// <returns>Attribute.</returns>
    public static SzCs From(IReadOnlyXElement element)
        => new SzCs(val: Parsers.Conversions.FromCtDecimal(element)!.Value);

    /// <inheritdoc/>
    public override string ToString()
    {
        // Prints as "SzCs { ... }", in the same layout as Sz.
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        stringBuilder.Append("SzCs");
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
    public bool Equals(SzCs? other)
        => ReferenceEquals(this, other) || base.Equals(other);

    /// <summary>
    /// Copy constructor for 'with'. All state lives in the base.
    /// </summary>
    private SzCs(SzCs original)
        : base(original)
    {
    }

    /// <summary>
    /// Provides destructuring ability.
    /// </summary>
    /// <paramref name="Value">Value.</paramref>
    public void Deconstruct(out int Value)
    {
        // Returns the base int as it is.
        Value = this.Value;
    }
}
