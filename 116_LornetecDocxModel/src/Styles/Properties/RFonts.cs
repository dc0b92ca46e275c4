/*
 * Models a run-fonts property as nine optional values: a Hint plus eight font and theme-font
 * names. From fills them from the attributes of an element, and ToXElement writes them back as
 * attributes of an element named by the base's XName. Equals, GetHashCode, PrintMembers, the
 * private copy constructor and Deconstruct each list all nine members by hand, so a new member has
 * to be added to every one of them, and to From and ToXElement, or copies, comparisons and output
 * will silently drop it.
 */
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
/// Represents the <see cref="ElementName.RunProperties"/>.
/// Run Fonts.
/// </summary>
public sealed partial record RFonts : ReplacementProperty
{
    /// <summary>
    /// Builds the property for XNames.W.rFonts.
    /// </summary>
    public RFonts(Hint? hint, string? ascii, string? eastAsia, string? hAnsi, string? cs, string? asciiTheme, string? eashAsiaTheme, string? hAnsiTheme, string? cstheme)
        : base(XNames.W.rFonts)
    {
        // Values are stored exactly as given, nulls included, with no validation; parameter
        // cstheme lands in CsTheme and eashAsiaTheme in EashAsiaTheme.
        this.Hint = hint;
        this.Ascii = ascii;
        this.EastAsia = eastAsia;
        this.HAnsi = hAnsi;
        this.Cs = cs;
        this.AsciiTheme = asciiTheme;
        this.EashAsiaTheme = eashAsiaTheme;
        this.HAnsiTheme = hAnsiTheme;
        this.CsTheme = cstheme;
    }

    /// <inheritdoc/>
    protected override Type EqualityContract => typeof(RFonts);

    /// <summary>
    /// Gets Hint.
    /// </summary>
    public Hint? Hint { get; init; }

    /// <summary>
    /// Gets Ascii.
    /// </summary>
    public string? Ascii { get; init; }

    /// <summary>
    /// Gets EastAsia.
    /// </summary>
    public string? EastAsia { get; init; }

    /// <summary>
    /// Gets HAnsi.
    /// </summary>
    public string? HAnsi { get; init; }

    /// <summary>
    /// Gets Cs.
    /// </summary>
    public string? Cs { get; init; }

    /// <summary>
    /// Gets AsciiTheme.
    /// </summary>
    public string? AsciiTheme { get; init; }

    /// <summary>
    /// Gets EashAsiaTheme.
    /// </summary>
    public string? EashAsiaTheme { get; init; }

    /// <summary>
    /// Gets HAnsiTheme.
    /// </summary>
    public string? HAnsiTheme { get; init; }

    /// <summary>
    /// Gets CsTheme.
    /// </summary>
    public string? CsTheme { get; init; }

    /// <summary>
    /// Gets the <see cref="RFonts"/> from <paramref name="element"/>.
    /// </summary>
    /// <param name="element">Element.</param>
    /// <returns>Instance of <see cref="RFonts"/>.</returns>
    public static RFonts From(IReadOnlyXElement element)
    {
        // Each attribute is read on its own, and a missing one gives null. Only hint is parsed,
        // through Conversions.ParseEnumOrNull; every other value keeps its raw text. The
        // eastAsiaTheme attribute feeds the EashAsiaTheme property.
        return new RFonts(
            hint: Conversions.ParseEnumOrNull<Hint>(element.Attribute(XNames.W.hint)),
            ascii: element.Attribute(XNames.W.ascii)?.Value,
            eastAsia: element.Attribute(XNames.W.eastAsia)?.Value,
            hAnsi: element.Attribute(XNames.W.hAnsi)?.Value,
            cs: element.Attribute(XNames.W.cs)?.Value,
            asciiTheme: element.Attribute(XNames.W.asciiTheme)?.Value,
            eashAsiaTheme: element.Attribute(XNames.W.eastAsiaTheme)?.Value,
            hAnsiTheme: element.Attribute(XNames.W.hAnsiTheme)?.Value,
            cstheme: element.Attribute(XNames.W.cstheme)?.Value);
    }

    /// <inheritdoc/>
    public override XElement ToXElement()
    {
        // Attributes go out in a different order from the one From reads them in, with hint last.
        // Every value passes through Conversions.ToAttributeIfNotNull, and reordering the
        // arguments here changes only the output attribute order, not equality.
        return new XElement(XName,
            Conversions.ToAttributeIfNotNull(XNames.W.ascii, Ascii),
            Conversions.ToAttributeIfNotNull(XNames.W.asciiTheme, AsciiTheme),
            Conversions.ToAttributeIfNotNull(XNames.W.eastAsia, EastAsia),
            Conversions.ToAttributeIfNotNull(XNames.W.eastAsiaTheme, EashAsiaTheme),
            Conversions.ToAttributeIfNotNull(XNames.W.hAnsi, HAnsi),
            Conversions.ToAttributeIfNotNull(XNames.W.hAnsiTheme, HAnsiTheme),
            Conversions.ToAttributeIfNotNull(XNames.W.cs, Cs),
            Conversions.ToAttributeIfNotNull(XNames.W.cstheme, CsTheme),
            Conversions.ToAttributeIfNotNull(XNames.W.hint, Hint));
    }

    /// <inheritdoc/>
    public override string ToString()
    {
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        stringBuilder.Append("RFonts");
        stringBuilder.Append(" { ");
        // This record's PrintMembers always returns true, so a space always comes before the
        // closing brace, as in "RFonts { ..., CsTheme = x }".
        if (PrintMembers(stringBuilder))
        {
            stringBuilder.Append(' ');
        }

        stringBuilder.Append('}');
        return stringBuilder.ToString();
    }

    /// <inheritdoc/>
    protected override bool PrintMembers(System.Text.StringBuilder builder)
    {
        // The ", " separator is added only when the base wrote something, so the text never starts
        // with a stray comma.
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }

        builder.Append("Hint = ");
        builder.Append(Hint.ToString());
        builder.Append(", Ascii = ");
        // Appending a null string adds nothing, so an unset font shows as "Ascii = ," with an
        // empty value.
        builder.Append(Ascii);
        builder.Append(", EastAsia = ");
        builder.Append(EastAsia);
        builder.Append(", HAnsi = ");
        builder.Append(HAnsi);
        builder.Append(", Cs = ");
        builder.Append(Cs);
        builder.Append(", AsciiTheme = ");
        builder.Append(AsciiTheme);
        builder.Append(", EashAsiaTheme = ");
        builder.Append(EashAsiaTheme);
        builder.Append(", HAnsiTheme = ");
        builder.Append(HAnsiTheme);
        builder.Append(", CsTheme = ");
        builder.Append(CsTheme);
        // Returns true because members were always written; ToString uses this to decide on the
        // trailing space.
        return true;
    }

    /// <inheritdoc/>
    public override int GetHashCode()
    {
        // unchecked makes the repeated multiplications wrap on overflow instead of throwing when
        // the project compiles with overflow checking.
        unchecked
        {
            int hashCode = base.GetHashCode();
            // Each step multiplies the running hash by -1521134295 and adds the next member's
            // hash. This must cover the same nine members as Equals so that equal instances hash
            // alike.
            hashCode = (hashCode * -1521134295) + EqualityComparer<Hint?>.Default.GetHashCode(Hint);
            hashCode = (hashCode * -1521134295) + EqualityComparer<string?>.Default.GetHashCode(Ascii);
            hashCode = (hashCode * -1521134295) + EqualityComparer<string?>.Default.GetHashCode(EastAsia);
            hashCode = (hashCode * -1521134295) + EqualityComparer<string?>.Default.GetHashCode(HAnsi);
            hashCode = (hashCode * -1521134295) + EqualityComparer<string?>.Default.GetHashCode(Cs);
            hashCode = (hashCode * -1521134295) + EqualityComparer<string?>.Default.GetHashCode(AsciiTheme);
            hashCode = (hashCode * -1521134295) + EqualityComparer<string?>.Default.GetHashCode(EashAsiaTheme);
            hashCode = (hashCode * -1521134295) + EqualityComparer<string?>.Default.GetHashCode(HAnsiTheme);
            hashCode = (hashCode * -1521134295) + EqualityComparer<string?>.Default.GetHashCode(CsTheme);
            return hashCode;
        }
    }

    /// <inheritdoc/>
    public bool Equals(RFonts? other)
    {
        // Identical references return true at once. Otherwise, the members of other are read only
        // after base.Equals succeeds, and all nine must match by default comparers; strings
        // compare ordinally, so "Arial" and "arial" differ.
        return ReferenceEquals(this, other) || (
            base.Equals(other) &&
            EqualityComparer<Hint?>.Default.Equals(Hint, other.Hint) &&
            EqualityComparer<string?>.Default.Equals(Ascii, other.Ascii) &&
            EqualityComparer<string?>.Default.Equals(EastAsia, other.EastAsia) &&
            EqualityComparer<string?>.Default.Equals(HAnsi, other.HAnsi) &&
            EqualityComparer<string?>.Default.Equals(Cs, other.Cs) &&
            EqualityComparer<string?>.Default.Equals(AsciiTheme, other.AsciiTheme) &&
            EqualityComparer<string?>.Default.Equals(EashAsiaTheme, other.EashAsiaTheme) &&
            EqualityComparer<string?>.Default.Equals(HAnsiTheme, other.HAnsiTheme) &&
            EqualityComparer<string?>.Default.Equals(CsTheme, other.CsTheme));
    }

    /// <summary>
    /// The record's with-expression cloning goes through this constructor, so any property not
    /// copied here would come back as its default in a with-copy.
    /// </summary>
    private RFonts(RFonts original)
        : base(original)
    {
        Hint = original.Hint;
        Ascii = original.Ascii;
        EastAsia = original.EastAsia;
        HAnsi = original.HAnsi;
        Cs = original.Cs;
        AsciiTheme = original.AsciiTheme;
        EashAsiaTheme = original.EashAsiaTheme;
        HAnsiTheme = original.HAnsiTheme;
        CsTheme = original.CsTheme;
    }

    /// <summary>
    /// Provides destructuring ability.
    /// </summary>
    /// <param name="Hint">Hint.</param>
    /// <param name="Ascii">Ascii.</param>
    /// <param name="EastAsia">EastAsia.</param>
    /// <param name="HAnsi">HAnsi.</param>
    /// <param name="Cs">Cs.</param>
    /// <param name="AsciiTheme">AsciiTheme.</param>
    /// <param name="EashAsiaTheme">EashAsiaTheme.</param>
    /// <param name="HAnsiTheme">HAnsiTheme.</param>
    /// <param name="CsTheme">CsTheme.</param>
    public void Deconstruct(out Hint? Hint, out string? Ascii, out string? EastAsia, out string? HAnsi, out string? Cs, out string? AsciiTheme, out string? EashAsiaTheme, out string? HAnsiTheme, out string? CsTheme)
    {
        // Outputs follow the constructor's parameter order, so positional deconstruction lines up
        // with construction.
        Hint = this.Hint;
        Ascii = this.Ascii;
        EastAsia = this.EastAsia;
        HAnsi = this.HAnsi;
        Cs = this.Cs;
        AsciiTheme = this.AsciiTheme;
        EashAsiaTheme = this.EashAsiaTheme;
        HAnsiTheme = this.HAnsiTheme;
        CsTheme = this.CsTheme;
    }
}
