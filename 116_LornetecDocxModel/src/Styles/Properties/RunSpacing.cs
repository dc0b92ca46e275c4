using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
/// The spacing between individual characters in a run.
/// </summary>
public sealed partial record RunSpacing : DecimalReplacementProperty
{
    /// <summary>
    /// Builds the property for XNames.W.spacing.
    /// </summary>
    public RunSpacing(int val)
        : base(XNames.W.spacing, val)
    {
    }

    /// <inheritdoc/>
    protected override Type EqualityContract => typeof(RunSpacing);

    /// <summary>
    /// Gets the Attribute from <paramref name="element"/>.
    /// </summary>
    /// <param name="element">Element.</param>
    /// <returns>Attribute.</returns>
    public static RunSpacing From(IReadOnlyXElement element)
        => new RunSpacing(val: Parsers.Conversions.FromCtDecimal(element)!.Value);

    /// <inheritdoc/>
    public override string ToString()
    {
        // Prints as "RunSpacing { ... }". With no members the result is "RunSpacing { }".
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        stringBuilder.Append("RunSpacing");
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
    public bool Equals(RunSpacing? other)
        => ReferenceEquals(this, other) || base.Equals(other);

    /// <summary>
    /// Copy constructor for 'with'. RunSpacing holds no extra fields.
    /// </summary>
    private RunSpacing(RunSpacing original)
        : base(original)
    {
    }

    /// <summary>
    /// Provides destructuring ability.
    /// </summary>
    /// <paramref name="Value">Value.</paramref>
    public void Deconstruct(out int Value)
    {
        // The int comes from the base Value property.
        Value = this.Value;
    }
}
