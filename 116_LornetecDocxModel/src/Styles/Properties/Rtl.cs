using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
/// Right To Left.
/// </summary>
public sealed partial record Rtl : OnOffReplacementProperty
{
    /// <summary>
    /// Builds the property for XNames.W.rtl.
    /// </summary>
    public Rtl(bool val)
        : base(XNames.W.rtl, val)
    {
    }

    /// <inheritdoc/>
    protected override Type EqualityContract => typeof(Rtl);

    /// <summary>
    /// Gets the Attribute from <paramref name="element"/>.
    /// </summary>
    /// <param name="element">Element.</param>
    /// <returns>Attribute.</returns>
    public static Rtl From(IReadOnlyXElement element)
        => new Rtl(val: Parsers.Conversions.CtOnOffToBool(element)!.Value);

    /// <inheritdoc/>
    public override string ToString()
    {
        // Prints as "Rtl { ... }". The space before '}' depends on whether the base wrote any
        // members.
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        stringBuilder.Append("Rtl");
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
    public bool Equals(Rtl? other)
        => ReferenceEquals(this, other) || base.Equals(other);

    /// <summary>
    /// Copy constructor for 'with'. All state lives in the base.
    /// </summary>
    private Rtl(Rtl original)
        : base(original)
    {
    }

    /// <summary>
    /// Provides destructuring ability.
    /// </summary>
    /// <paramref name="Value">Value.</paramref>
    public void Deconstruct(out bool Value)
    {
        // Exposes the base bool so the record can be used in positional patterns.
        Value = this.Value;
    }
}
