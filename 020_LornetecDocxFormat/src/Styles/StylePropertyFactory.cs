/*
 * Turns document XML property elements into typed StyleProperty objects. A static table, keyed by
 * fully qualified element name, pairs each known element with a delegate that builds its wrapper.
 * TryCreate looks the element's name up in that table, then falls back to rebuilding any element
 * with local name sz-cs as w:szCs, and otherwise reports failure with a null result. The w:spacing
 * entry goes through CreateSpacing, which picks paragraph or run spacing from the element's
 * parent, so that element must still be attached to its pPr or rPr when it is passed in.
 */
using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;

namespace Lornetec.Docx.Format.Styles;

/// <summary>
/// Stateless apart from the read-only lookup table, so callers need no instance and no setup call
/// before TryCreate.
/// </summary>
public static class StylePropertyFactory
{
    /// <summary>
    /// Keys are XName values, so a match needs both namespace and local name: w:shadow builds
    /// Shadow while w14:shadow builds Shadow2010. Each entry goes through Dictionary.Add, so adding
    /// a key that is already listed throws during type initialization and breaks every use of this
    /// class. Most delegates pass the element straight to a constructor; spacing uses a method
    /// group instead because its result depends on context.
    /// </summary>
    private static readonly Dictionary<XName, Func<IReadOnlyXElement, StyleProperty>> PropertyFactories = new()
    {
        { XNames.W.rStyle, element => new RStyle(element) },
        { XNames.W.pStyle, element => new PStyle(element) },
        { XNames.W.tblStyle, element => new TableStyle(element) },
        { XNames.W.b, element => new Bold(element) },
        { XNames.W.bCs, element => new BoldComplexScript(element) },
        { XNames.W.caps, element => new Caps(element) },
        { XNames.W.emboss, element => new Emboss(element) },
        { XNames.W.i, element => new Italic(element) },
        { XNames.W.iCs, element => new ItalicComplexScript(element) },
        { XNames.W.imprint, element => new Imprint(element) },
        { XNames.W.outline, element => new Outline(element) },
        { XNames.W.shadow, element => new Shadow(element) },
        { XNames.W.smallCaps, element => new SmallCaps(element) },
        { XNames.W.strike, element => new Strike(element) },
        { XNames.W.vanish, element => new Vanish(element) },
        { XNames.W.ind, element => new Indent(element) },
        { XNames.W.lang, element => new Lang(element) },
        { XNames.W.name, element => new Name(element) },
        { XNames.W.adjustRightInd, element => new AdjustRightInd(element) },
        { XNames.W.autoSpaceDE, element => new AutoSpaceDe(element) },
        { XNames.W.autoSpaceDN, element => new AutoSpaceDn(element) },
        { XNames.W.bidi, element => new Bidi(element) },
        { XNames.W.cnfStyle, element => new CnfStyle(element) },
        { XNames.W.contextualSpacing, element => new ContextualSpacing(element) },
        { XNames.W.divId, element => new DivId(element) },
        { XNames.W.framePr, element => new FramePr(element) },
        { XNames.W.jc, element => new Justification(element) },
        { XNames.W.keepLines, element => new KeepLines(element) },
        { XNames.W.keepNext, element => new KeepNext(element) },
        { XNames.W.kinsoku, element => new Kinsoku(element) },
        { XNames.W.mirrorIndents, element => new MirrorIndents(element) },
        { XNames.W.numPr, element => new NumPr(element) },
        { XNames.W.outlineLvl, element => new OutlineLvl(element) },
        { XNames.W.overflowPunct, element => new OverflowPunct(element) },
        { XNames.W.pageBreakBefore, element => new PageBreakBefore(element) },
        { XNames.W.pBdr, element => new PBdr(element) },
        { XNames.W.shd, element => new Shd(element) },
        { XNames.W.snapToGrid, element => new SnapToGrid(element) },
        { XNames.W.suppressAutoHyphens, element => new SuppressAutoHyphens(element) },
        { XNames.W.suppressLineNumbers, element => new SuppressLineNumbers(element) },
        { XNames.W.suppressOverlap, element => new SuppressOverlap(element) },
        { XNames.W.tabs, element => new Tabs(element) },
        { XNames.W.textAlignment, element => new TextAlignment(element) },
        { XNames.W.textboxTightWrap, element => new TextboxTightWrap(element) },
        { XNames.W.textDirection, element => new TextDirection(element) },
        { XNames.W.topLinePunct, element => new TopLinePunct(element) },
        { XNames.W.widowControl, element => new WidowControl(element) },
        { XNames.W.wordWrap, element => new WordWrap(element) },
        { XNames.W.bdr, element => new Bdr(element) },
        { XNames.W.color, element => new Color(element) },
        { XNames.W.cs, element => new ComplexScript(element) },
        { XNames.W.dstrike, element => new Dstrike(element) },
        { XNames.W.eastAsianLayout, element => new EastAsianLayout(element) },
        { XNames.W.effect, element => new Effect(element) },
        { XNames.W.em, element => new Em(element) },
        { XNames.W.fitText, element => new FitText(element) },
        { XNames.W.highlight, element => new Highlight(element) },
        { XNames.W.kern, element => new Kern(element) },
        { XNames.W.noProof, element => new NoProof(element) },
        { XNames.W.oMath, element => new OMath(element) },
        { XNames.W.position, element => new Position(element) },
        { XNames.W.rFonts, element => new RFonts(element) },
        { XNames.W.rtl, element => new Rtl(element) },
        { XNames.W.spacing, CreateSpacing },
        { XNames.W.specVanish, element => new SpecVanish(element) },
        { XNames.W.sz, element => new Sz(element) },
        { XNames.W.szCs, element => new SzCs(element) },
        { XNames.W.u, element => new Underline(element) },
        { XNames.W.vertAlign, element => new VertAlign(element) },
        { XNames.W.w, element => new Width(element) },
        { XNames.W.webHidden, element => new WebHidden(element) },
        { XNames.W15.collapsed, element => new Collapsed(element) },
        { XNames.W14.ligatures, element => new Ligatures(element) },
        { XNames.W14.cntxtAlts, element => new CntxtAlts(element) },
        { XNames.W14.textFill, element => new TextFill(element) },
        { XNames.W14.textOutline, element => new TextOutline(element) },
        { XNames.W14.scene3d, element => new Scene3D(element) },
        { XNames.W14.shadow, element => new Shadow2010(element) },
        { XNames.W14.numForm, element => new NumForm(element) },
        { XNames.W14.numSpacing, element => new NumSpacing(element) },
        { XNames.W14.stylisticSets, element => new StylisticSets(element) },
        { XNames.W14.glow, element => new Glow(element) },
        { XNames.W14.reflection, element => new Reflection(element) },
        { XNames.W14.props3d, element => new Props3D(element) },
        { XNames.W.aliases, element => new Aliases(element) },
        { XNames.W.basedOn, element => new BasedOn(element) },
        { XNames.W.next, element => new Next(element) },
        { XNames.W.link, element => new Link(element) },
        { XNames.W.autoRedefine, element => new AutoRedefine(element) },
        { XNames.W.hidden, element => new Hidden(element) },
        { XNames.W.uiPriority, element => new UiPriority(element) },
        { XNames.W.semiHidden, element => new SemiHidden(element) },
        { XNames.W.unhideWhenUsed, element => new UnhideWhenUsed(element) },
        { XNames.W.personal, element => new Personal(element) },
        { XNames.W.personalCompose, element => new PersonalCompose(element) },
        { XNames.W.locked, element => new Locked(element) },
        { XNames.W.qFormat, element => new QFormat(element) },
        { XNames.W.personalReply, element => new PersonalReply(element) },
        { XNames.W.rsid, element => new Rsid(element) },
    };

    /// <summary>
    /// Try to create a <see cref="StyleProperty"/> for the specified element. Do not
    /// throw an exception if we don't understand the element.
    /// </summary>
    public static bool TryCreate(
        IReadOnlyXElement element,
        [NotNullWhen(true)] out StyleProperty? property)
    {
        // Exact name lookup comes first, so a recognised element never reaches the local-name
        // fallback below.
        if (PropertyFactories.TryGetValue(
                element.Name,
                out var func))
        {
            // The delegate receives the element exactly as it was given, including its parent
            // link, which CreateSpacing relies on.
            property = func(element);
            return true;
        }

        // We special case this because, while sz is at the same level, szCs is a run
        // property and not allowed in the style properties.
        if (element.Name.LocalName == "sz-cs")
        {
            // This check compares only LocalName, so an sz-cs element in any namespace qualifies.
            // Only the original element's attributes are passed into the new w:szCs element, so
            // any child content is not carried over. The result is built from this fresh element
            // rather than from the original.
            property = new SzCs(new XElement(XNames.W.szCs, element.Attributes()));
            return true;
        }

        // no special handling required
        property = null;
        // Unrecognised elements end here with a null property and no exception, leaving callers
        // free to skip or keep them as they choose.
        return false;
    }

    /// <summary>
    /// The same w:spacing name means different things under paragraph and run properties, so the
    /// wrapper type is chosen here from where the element sits in the tree rather than from its
    /// name alone.
    /// </summary>
    private static StyleProperty CreateSpacing(IReadOnlyXElement element)
    {
        // Guards the table wiring: this method is meant to be reached only through the w:spacing
        // entry.
        Assert.That(element.Name == XNames.W.spacing, "element.Name == W.spacing");

        // With no parent, the null-conditional operator gives a null name instead of dereferencing
        // a missing parent.
        var parent = element.Parent?.Name;

        Assert.That(
            parent is not null,
            "parent of spacing element is null");

        // For example, <w:pPr><w:spacing .../></w:pPr> gives a parent name of w:pPr and yields
        // ParagraphSpacing.
        if (parent == XNames.W.pPr)
        {
            return new ParagraphSpacing(element);
        }

        // A w:spacing inside w:rPr yields RunSpacing; the two checks cannot both match because the
        // parent has a single name.
        if (parent == XNames.W.rPr)
        {
            return new RunSpacing(element);
        }

        // Any other parent, such as a table or section property container, raises
        // InvalidOperationException naming that parent. This exception passes out through
        // TryCreate to its caller, unlike the false result given for unknown element names.
        throw new InvalidOperationException($"unhandled parent: {parent}");
    }
}
