using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
/// Position.
/// </summary>
public sealed partial record Position : DecimalReplacementProperty
{
    /// <summary>
    /// Builds the property for XNames.W.position.
    /// </summary>
    public Position(int val)
        : base(XNames.W.position, val)
    {
    }

    /// <inheritdoc/>
    protected override Type EqualityContract => typeof(Position);

    /// <summary>
    /// Gets the Attribute from <paramref name="element"/>.
    /// </summary>
    /// <param name="element">Element.</param>
    /// <returns>Attribute.</returns>
    public static Position From(IReadOnlyXElement element)
        => new Position(val: Parsers.Conversions.FromCtDecimal(element)!.Value);

    /// <inheritdoc/>
    public override string ToString()
    {
        // Same layout as the other records, for example "Position { ... }". The space before the
        // closing brace appears only if PrintMembers returned true.
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        stringBuilder.Append("Position");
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
    public bool Equals(Position? other)
        => ReferenceEquals(this, other) || base.Equals(other);

    /// <summary>
    /// Copy constructor for 'with'. Position adds no state, so only the base needs copying.
    /// </summary>
    private Position(Position original)
        : base(original)
    {
    }

    /// <summary>
    /// Provides destructuring ability.
    /// </summary>
    /// <paramref name="Value">Value.</paramref>
    public void Deconstruct(out int Value)
    {
        // Value is the int held by the base property. It is exposed here so the record can be
        // deconstructed.
        Value = this.Value;
    }
}
