/*
 * Builds the w:pPr for a paragraph in the revision output and adds a tracked paragraph-property
 * change only when the formatting really differs. The right paragraph's own pPr is the starting
 * point. The effective properties that each document's style cache resolves for the left and right
 * paragraphs are compared first. If they differ, a filtered set of previous properties is derived
 * and compared again with the right side after normalisation. A w:pPrChange is appended only when
 * both checks find a difference.
 */
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Schema;
using Lornetec.Docx.Schema.XNames;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.DiffElements;

internal class DiffParagraphProperty : DiffElement
{
    //////////////////////// Constructors

    private DiffParagraphProperty(
        IEnumerable<IDiffElement>? children,
        IReadOnlyXElement? leftParent,
        IReadOnlyXElement? rightParent)
        : base(children, leftParent, rightParent, ChangeType.NotApplicable, null)
    { }

    ////////////////////////  Public Methods 

    public static DiffParagraphProperty From(IReadOnlyXElement? leftParent, IReadOnlyXElement? rightParent)
        => new(null, leftParent, rightParent);

    protected override XElement ToXElement(ComparisonState state)
    {
        // The result always starts as a clone of the right paragraph's pPr, or an empty pPr when
        // there is no right paragraph or it has none, so every return path yields a w:pPr.
        XElement result = (RightParent?.Element(W.pPr)?.Clone()) ?? new XElement(W.pPr);

        // A missing paragraph on either side counts as having empty properties, so a paragraph
        // present on one side only is still compared against something.
        var rightParagraphProperties = RightParent == null
            ? Format.Styles.ParagraphProperties.Empty
            : state.RightDocument.MainDocxPart.EffectiveStyleDefinitionsCache.GetEffectiveParagraphProperties(RightParent);

        var leftParagraphProperties = LeftParent == null
            ? Format.Styles.ParagraphProperties.Empty
            : state.LeftDocument.MainDocxPart.EffectiveStyleDefinitionsCache.GetEffectiveParagraphProperties(LeftParent);

        // When both sides resolve to equal effective properties, the right pPr is returned as is
        // and no change is recorded.
        if (rightParagraphProperties == leftParagraphProperties)
        {
            return result;
        }

        // Calc the effective previous paragraph styleProperties, including inherited properties from base styles.
        var leftPPr = RightParent?.Element(W.pPr) ?? new XElement(W.pPr);
        // The right paragraph's direct pPr is parsed into style properties and passed to the
        // filter together with both effective sets.
        var leftStyleProps = Format.Styles.ParagraphProperties.From(leftPPr);
        var effectiveParagraphProperties = StylePropertiesFilter.GetEffectivePreviousStyleProperties(state.ConfigHelper, leftParagraphProperties, rightParagraphProperties, leftStyleProps);
        var previousParagraphProperties = Format.Styles.ParagraphProperties.From(effectiveParagraphProperties);

        var xprevstyle = previousParagraphProperties.ToXElement();

        // A difference in the effective properties can vanish after filtering, so the two sides
        // are compared again as XML after normalisation before a change is recorded.
        if (xprevstyle.IsEqualUpToNormalisation(rightParagraphProperties.ToXElement()))
        {
            return result;
        }

        // The w:pPrChange holds the filtered previous properties plus the revision attributes from
        // the configuration, and it is appended after the existing children of the cloned pPr.
        result.Add(new XElement(W.pPrChange, xprevstyle, state.ConfigHelper.GetRevisionAttributes()));

        return result;
    }
}
