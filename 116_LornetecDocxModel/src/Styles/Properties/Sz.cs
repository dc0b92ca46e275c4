using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
/// Font Size.
/// </summary>
public sealed partial record Sz : DecimalReplacementProperty
{
    /// <summary>
    /// Builds the property for XNames.W.sz.
    /// </summary>
    public Sz(int val)
        : base(XNames.W.sz, val)
    {
    }

    /// <inheritdoc/>
    protected override Type EqualityContract => typeof(Sz);

    /// <summary>
    /// Gets the Attribute from <paramref name="element"/>.
    /// </summary>
    /// <param name="element">Element.</param>
    /// <returns>Attribute.</returns>
    public static Sz From(IReadOnlyXElement element)
        => new Sz(val: Parsers.Conversions.FromCtDecimal(element)!.Value);

    /// <inheritdoc/>
    public override string ToString()
    {
        // Prints as "Sz { ... }". The base decides which members appear.
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        stringBuilder.Append("Sz");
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
    public bool Equals(Sz? other)
        => ReferenceEquals(this, other) || base.Equals(other);

    /// <summary>
    /// Copy constructor for 'with'. Sz adds nothing to the base.
    /// </summary>
    private Sz(Sz original)
        : base(original)
    {
    }

    /// <summary>
    /// Provides destructuring ability.
    /// </summary>
    /// <paramref name="Value">Value.</paramref>
    public void Deconstruct(out int Value)
    {
        // Returns the int stored in the base property as it is, with no conversion.
        Value = this.Value;
    }
}
