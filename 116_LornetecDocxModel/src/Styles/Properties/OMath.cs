using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
/// Information for a mathematical zone.
/// </summary>
public sealed partial record OMath : OnOffReplacementProperty
{
    /// <summary>
    /// Builds the property for XNames.W.oMath.
    /// </summary>
    public OMath(bool val)
        : base(XNames.W.oMath, val)
    {
    }

    /// <inheritdoc/>
    protected override Type EqualityContract => typeof(OMath);

    /// <summary>
    /// Gets the Attribute from <paramref name="element"/>.
    /// </summary>
    /// <param name="element">Element.</param>
    /// <returns>Attribute.</returns>
    public static OMath From(IReadOnlyXElement element)
        => new OMath(val: Parsers.Conversions.CtOnOffToBool(element)!.Value);

    /// <inheritdoc/>
    public override string ToString()
    {
        // The braces are always written. The trailing space is added only when PrintMembers
        // reports it wrote something, so an empty record prints as "OMath { }" rather than "OMath
        // {}".
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        stringBuilder.Append("OMath");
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
    public bool Equals(OMath? other)
        => ReferenceEquals(this, other) || base.Equals(other);

    /// <summary>
    /// Used by 'with' expressions. It holds no fields of its own, so everything copied comes from
    /// the base copy constructor.
    /// </summary>
    private OMath(OMath original)
        : base(original)
    {
    }

    /// <summary>
    /// Provides destructuring ability.
    /// </summary>
    /// <paramref name="Value">Value.</paramref>
    public void Deconstruct(out bool Value)
    {
        // Value comes from the base property. This lets callers write "var (on) = oMath;".
        Value = this.Value;
    }
}
