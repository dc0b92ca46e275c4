using Lornetec.Docx.Schema;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Xml;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using Lornetec.Utilities.NetStandard;

namespace Lornetec.Docx.Model.Styles.PropertyContainers;

/// <summary>
///     Represents the whole <c>*_RUN_PROPERTIES_BLOCK</c>
/// </summary>
public sealed record RunProperties : StylePropertyContainer<RunProperties>
{

    /// <summary>
    ///     Creates a new instance of <see cref="RunProperties"/>
    /// </summary>
    /// <param name="properties">
    ///     All run properties that are not the run style.
    /// </param>
    /// <param name="rStyle">
    ///     The run style
    /// </param>
    /// <remarks>
    ///     The run style cannot be sensibly merged and later unmerged,
    ///     which is why we don't expose the run style as right now
    ///     as <see cref="StylePropertyContainer{TContainer}.Add"/> the
    ///     run style.
    /// </remarks>
    public RunProperties(
        IEnumerable<StyleProperty> properties,
        string? rStyle
    ) : base(s_ordering, properties)
    {
        RStyle = rStyle;
    }

    /// <summary>
    /// Copy constructor for with-expressions; it keeps RStyle, which the public merge path drops.
    /// </summary>
    private RunProperties(RunProperties original) : base(original)
    {
        RStyle = original.RStyle;
    }

    /// <inheritdoc/>
    protected override Type EqualityContract => typeof(RunProperties);

    /// <summary>
    ///     The run style.
    /// </summary>
    /// <remarks>
    ///     The run style cannot be sensibly merged and later unmerged,
    ///     which is why we don't expose the run style as right now
    ///     as <see cref="StylePropertyContainer{TContainer}.Add"/> the
    ///     run style.
    /// </remarks>
    public string? RStyle { get; }


    /// <summary>
    ///     Experimental API
    /// </summary>
    public static RunProperties Empty =>
        new(new List<StyleProperty>(), null);

    /// <inheritdoc/>
    public override bool IsEmpty =>
        RStyle is null && !this.Any();


    /// <summary>
    /// Canonical order of children inside w:rPr. SnapToGrid and Shd are also listed in the
    /// paragraph ordering, so their position differs per container.
    /// </summary>
    private static readonly Ordering s_ordering = new()
    {
        typeof(RFonts),
        typeof(Bold),
        typeof(BoldComplexScript),
        typeof(Italic),
        typeof(ItalicComplexScript),
        typeof(Caps),
        typeof(SmallCaps),
        typeof(Strike),
        typeof(Dstrike),
        typeof(Outline),
        typeof(Shadow),
        typeof(Emboss),
        typeof(Imprint),
        typeof(NoProof),
        typeof(SnapToGrid),
        typeof(Vanish),
        typeof(WebHidden),
        typeof(Color),
        typeof(RunSpacing),
        typeof(Width),
        typeof(Kern),
        typeof(Position),
        typeof(Sz),
        typeof(SzCs),
        typeof(Highlight),
        typeof(Underline),
        typeof(Effect),
        typeof(Bdr),
        typeof(Shd),
        typeof(FitText),
        typeof(VertAlign),
        typeof(Rtl),
        typeof(ComplexScript),
        typeof(Em),
        typeof(Lang),
        typeof(EastAsianLayout),
        typeof(SpecVanish),
        typeof(OMath),
        typeof(Ligatures),
        typeof(NumForm),
        typeof(NumSpacing),
        typeof(StylisticSets),
        typeof(CntxtAlts),
        typeof(Glow),
        typeof(Shadow2010),
        typeof(Reflection),
        typeof(TextOutline),
        typeof(TextFill),
        typeof(Scene3d),
        typeof(Props3d),
    };

    /// <remarks>
    ///     Note that <see cref="RunProperties"/> also has a <see cref="RStyle"/>.
    /// </remarks>
    public override XElement ToXElement()
    {
        // The result is always a w:rPr element, even when there are no properties and no style, so
        // callers that must omit empty blocks should check IsEmpty first.
        var result = new XElement(XNames.W.rPr);

        if (RStyle is not null)
        {
            // rStyle is written before every other property, ahead of the ordered list.
            result.Add(new XElement(XNames.W.rStyle, new XAttribute(XNames.W.val, RStyle)));
        }

        // ToArray materialises the child elements before they are added to the parent.
        result.Add(this.Select(e => e.ToXElement()).ToArray());

        return result;
    }

    /// <summary>
    /// Merging uses the document default run properties of the styles part as the baseline for the
    /// chosen method.
    /// </summary>
    public static Merge<RunProperties> GetMergeDelegate(
        MergeMethod method,
        StylesPart stylesPart
    ) => (left, right) => new RunProperties(
        left.Merge(right, stylesPart.DocDefaultRunProperties, method),
        rStyle: null
    );
}
