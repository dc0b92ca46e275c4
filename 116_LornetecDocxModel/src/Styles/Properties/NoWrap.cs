using System.Text;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <inheritdoc />
/// <remarks>
///     A ReplacementProperty corresponding to a <c>noWrap</c> element and type <code>CT_OnOff (§17.17.4)</code>.
/// </remarks>
public sealed partial record NoWrap : OnOffReplacementProperty, IEquatable<NoWrap>
{
    /// <summary>
    /// Builds the property for XNames.W.noWrap.
    /// </summary>
    public NoWrap(bool Value)
        : base(XNames.W.noWrap, Value)
    {
    }

    /// <summary>
    /// Pinning the contract to NoWrap keeps it from comparing equal to WebHidden or any other
    /// on/off property with the same flag.
    /// </summary>
    protected override Type EqualityContract
        => typeof(NoWrap);

    /// <summary>
    /// The null-forgiving access makes a CT_OnOff that yields no boolean fail here instead of
    /// producing a property with an unknown state.
    /// </summary>
    public static NoWrap From(IReadOnlyXElement element)
        // We specifically throw if null here so this property can only ever
        // contain non-null values.
        => new(element.CtOnOffToBool()!.Value);

    public override string ToString()
    {
        var builder = new StringBuilder();

        builder.Append(nameof(NoWrap));
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');

        return builder.ToString();
    }

    protected override bool PrintMembers(StringBuilder builder)
        => base.PrintMembers(builder);

    public override int GetHashCode()
        => base.GetHashCode();

    public bool Equals(NoWrap? other)
        => (object)this == other || base.Equals(other);

    private NoWrap(NoWrap original)
        : base(original)
    {
    }

    public void Deconstruct(out bool Value)
    {
        Value = this.Value;
    }
}
