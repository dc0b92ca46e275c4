using System.Text;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
///     rPr element corresponding to <c>webHidden</c> property and defined by <c>CT_OnOff</c>.
/// </summary>
/// <remarks>
///     <example>
///         <c>&lt;w:webHidden /&gt;</c>
///     </example>
/// </remarks>
public sealed partial record WebHidden
    : OnOffReplacementProperty,
      IEquatable<WebHidden>
{
    /// <summary>
    /// Builds the property for XNames.W.webHidden.
    /// </summary>
    public WebHidden(bool Value)
        : base(XNames.W.webHidden, Value)
    {
    }

    /// <summary>
    /// The null-forgiving access makes a CT_OnOff that yields no boolean fail here instead of
    /// producing a property with an unknown state.
    /// </summary>
    public static WebHidden From(IReadOnlyXElement element)
        // We specifically throw if null here so this property can only ever contain non-null values.
        => new(element.CtOnOffToBool()!.Value);

    public override string ToString()
    {
        var builder = new StringBuilder();

        builder.Append(nameof(WebHidden));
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

    /// <summary>
    /// Equality rests entirely on the base on/off value, so two WebHidden records with the same
    /// flag are equal regardless of instance.
    /// </summary>
    public bool Equals(WebHidden? other)
        => (object)this == other || base.Equals(other);

    private WebHidden(WebHidden original)
        : base(original)
    {
    }

    public void Deconstruct(out bool Value)
    {
        Value = this.Value;
    }
}
