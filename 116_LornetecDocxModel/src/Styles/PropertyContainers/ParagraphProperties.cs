using Lornetec.Docx.Schema;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Xml;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using Lornetec.Utilities.NetStandard;

namespace Lornetec.Docx.Model.Styles.PropertyContainers;

/// <summary>
///     Represents the whole <c>*_PARAGRAPH_PROPERTIES_BLOCK</c>
/// </summary>
public sealed record ParagraphProperties : StylePropertyContainer<ParagraphProperties>
{
    /// <summary>
    ///     Creates a new instance of <see cref="ParagraphProperties"/>
    /// </summary>
    /// <param name="properties">
    ///     All paragraph properties that are not the paragraph style.
    /// </param>
    /// <param name="pStyle">
    ///     The paragraph style
    /// </param>
    /// <remarks>
    ///     The paragraph style cannot be sensibly merged and later unmerged,
    ///     which is why we don't expose the paragraph style as right now
    ///     as <see cref="StylePropertyContainer{TContainer}.Add"/> the
    ///     paragraph style.
    /// </remarks>
    public ParagraphProperties(
        IEnumerable<StyleProperty> properties,
        string? pStyle
    ) : base(s_ordering, properties)
    {
        // A null style means no w:pStyle element is written; IsEmpty also treats null as absent.
        PStyle = pStyle;
    }

    /// <summary>
    /// Record copy constructor used by with-expressions; the style name is carried over so a copy
    /// keeps its paragraph style.
    /// </summary>
    private ParagraphProperties(ParagraphProperties original) : base(original)
    {
        PStyle = original.PStyle;
    }

    /// <inheritdoc/>
    protected override Type EqualityContract => typeof(ParagraphProperties);

    /// <summary>
    ///     The paragraph style.
    /// </summary>
    /// <remarks>
    ///     The paragraph style cannot be sensibly merged and later unmerged,
    ///     which is why we don't expose the paragraph style as right now
    ///     as <see cref="StylePropertyContainer{TContainer}.Add"/> the
    ///     paragraph style.
    /// </remarks>
    public string? PStyle { get; }

    /// <summary>
    ///     Experimental API
    /// </summary>
    public static ParagraphProperties Empty =>
        new(new List<StyleProperty>(), null);

    /// <inheritdoc/>
    public override bool IsEmpty =>
        PStyle is null && !this.Any();


    /// <summary>
    /// Canonical order of child properties inside w:pPr. A property type missing from this list has
    /// no defined position.
    /// </summary>
    private static readonly Ordering s_ordering = new()
    {
        typeof(KeepNext),
        typeof(KeepLines),
        typeof(PageBreakBefore),
        typeof(FramePr),
        typeof(WidowControl),
        typeof(NumPr),
        typeof(SuppressLineNumbers),
        typeof(PBdr),
        typeof(Shd),
        typeof(Tabs),
        typeof(SuppressAutoHyphens),
        typeof(Kinsoku),
        typeof(WordWrap),
        typeof(OverflowPunct),
        typeof(TopLinePunct),
        typeof(AutoSpaceDe),
        typeof(AutoSpaceDn),
        typeof(Bidi),
        typeof(AdjustRightInd),
        typeof(SnapToGrid),
        typeof(ParagraphSpacing),
        typeof(Indent),
        typeof(ContextualSpacing),
        typeof(MirrorIndents),
        typeof(SuppressOverlap),
        typeof(Justification),
        typeof(TextDirection),
        typeof(TextAlignment),
        typeof(TextboxTightWrap),
        typeof(OutlineLvl),
        typeof(DivId),
        typeof(CnfStyle),
        typeof(Collapsed),
    };

    public override XElement ToXElement()
    {
        // The style element is added before the sorted properties, so pStyle always comes first
        // inside w:pPr.
        var result = new XElement(XNames.W.pPr);

        if (PStyle is not null)
        {
            result.Add(new XElement(XNames.W.pStyle, new XAttribute(XNames.W.val, PStyle)));
        }

        // Properties are written in the container's enumeration order, so the output follows that
        // order rather than the order they were added in.
        result.Add(this.Select(e => e.ToXElement()).ToArray());

        return result;
    }

    /// <summary>
    /// The returned delegate merges against the document default paragraph properties of the given
    /// styles part.
    /// </summary>
    public static Merge<ParagraphProperties> GetMergeDelegate(
        MergeMethod method,
        StylesPart stylesPart
    ) => (left, right) => new ParagraphProperties(
        left.Merge(right, stylesPart.DocDefaultParagraphProperties, method),
        pStyle: null
    );
}
