/*
 * Wraps WordprocessingML property elements in sealed types so callers can tell them apart by type,
 * and hands each one to one of four bases: ToggleProperty, ReplacementProperty,
 * StyleDefinitionProperties or MergedAttributeProperty. Toggle types fix their XName in the
 * constructor, which is what lets them also be built from a bool with no source element.
 * Replacement and style-definition types pass only the element, so their name is whatever that
 * element carries. The two merged-attribute types accept either an element or a bare attribute
 * list, the latter under a fixed name.
 */
using Lornetec.Xml;

namespace Lornetec.Docx.Format.Styles;

// The typed properties that StylePropertyFactory, TogglePropertyFactory and the ordering tables of
// ParagraphProperties and RunProperties name. Each keeps its element as read; the base class
// decides how two of them merge.

public sealed class Bold : ToggleProperty
{
    /// <summary>
    /// The name is given explicitly as w:b rather than taken from element.Name, the same name the
    /// bool constructor below passes, so both forms of Bold carry one name.
    /// </summary>
    public Bold(IReadOnlyXElement element) : base(element, XNames.W.b) { }

    /// <summary>
    /// Builds the toggle from a plain value with no element behind it; the fixed name w:b is then
    /// the only thing that says which property it is, and every toggle type below follows this
    /// pattern.
    /// </summary>
    public Bold(bool value) : base(value, XNames.W.b) { }
}

/// <summary>
/// Bold and BoldComplexScript are separate types with separate names (w:b and w:bCs), so they are
/// distinct properties and a value for one is never a value for the other.
/// </summary>
public sealed class BoldComplexScript : ToggleProperty
{
    public BoldComplexScript(IReadOnlyXElement element) : base(element, XNames.W.bCs) { }

    public BoldComplexScript(bool value) : base(value, XNames.W.bCs) { }
}

public sealed class Caps : ToggleProperty
{
    public Caps(IReadOnlyXElement element) : base(element, XNames.W.caps) { }

    public Caps(bool value) : base(value, XNames.W.caps) { }
}

public sealed class Emboss : ToggleProperty
{
    public Emboss(IReadOnlyXElement element) : base(element, XNames.W.emboss) { }

    public Emboss(bool value) : base(value, XNames.W.emboss) { }
}

public sealed class Italic : ToggleProperty
{
    public Italic(IReadOnlyXElement element) : base(element, XNames.W.i) { }

    public Italic(bool value) : base(value, XNames.W.i) { }
}

public sealed class ItalicComplexScript : ToggleProperty
{
    public ItalicComplexScript(IReadOnlyXElement element) : base(element, XNames.W.iCs) { }

    public ItalicComplexScript(bool value) : base(value, XNames.W.iCs) { }
}

public sealed class Imprint : ToggleProperty
{
    public Imprint(IReadOnlyXElement element) : base(element, XNames.W.imprint) { }

    public Imprint(bool value) : base(value, XNames.W.imprint) { }
}

public sealed class Outline : ToggleProperty
{
    public Outline(IReadOnlyXElement element) : base(element, XNames.W.outline) { }

    public Outline(bool value) : base(value, XNames.W.outline) { }
}

public sealed class Shadow : ToggleProperty
{
    public Shadow(IReadOnlyXElement element) : base(element, XNames.W.shadow) { }

    public Shadow(bool value) : base(value, XNames.W.shadow) { }
}

public sealed class SmallCaps : ToggleProperty
{
    public SmallCaps(IReadOnlyXElement element) : base(element, XNames.W.smallCaps) { }

    public SmallCaps(bool value) : base(value, XNames.W.smallCaps) { }
}

public sealed class Strike : ToggleProperty
{
    public Strike(IReadOnlyXElement element) : base(element, XNames.W.strike) { }

    public Strike(bool value) : base(value, XNames.W.strike) { }
}

public sealed class Vanish : ToggleProperty
{
    public Vanish(IReadOnlyXElement element) : base(element, XNames.W.vanish) { }

    public Vanish(bool value) : base(value, XNames.W.vanish) { }
}

/// <summary>
/// Collapsed and CntxtAlts are the toggles whose fixed names lie in the W15 and W14 namespaces
/// instead of W, so an element with the same local name in the W namespace does not share their
/// name.
/// </summary>
public sealed class Collapsed : ToggleProperty
{
    public Collapsed(IReadOnlyXElement element) : base(element, XNames.W15.collapsed) { }

    public Collapsed(bool value) : base(value, XNames.W15.collapsed) { }
}

public sealed class CntxtAlts : ToggleProperty
{
    public CntxtAlts(IReadOnlyXElement element) : base(element, XNames.W14.cntxtAlts) { }

    public CntxtAlts(bool value) : base(value, XNames.W14.cntxtAlts) { }
}

/// <summary>
/// From here on the replacement types pass only the element to the base, so no name is fixed in
/// this file. RStyle, unlike PStyle, exposes no style id of its own; its value is reached only
/// through the base class.
/// </summary>
public sealed class RStyle : ReplacementProperty
{
    public RStyle(IReadOnlyXElement element) : base(element) { }
}

/// <summary>
/// PStyle is the only replacement type here that exposes the w:val it wraps. The null-forgiving !
/// in StyleId changes nothing at run time, so StyleId is null when the element has no w:val
/// attribute.
/// </summary>
public sealed class PStyle : ReplacementProperty
{
    public PStyle(IReadOnlyXElement element) : base(element) { }

    /// <summary>The referenced paragraph style's id (w:val).</summary>
    public string StyleId => Attribute(XNames.W.val)?.Value!;
}

public sealed class TableStyle : ReplacementProperty
{
    public TableStyle(IReadOnlyXElement element) : base(element) { }
}

public sealed class Name : ReplacementProperty
{
    public Name(IReadOnlyXElement element) : base(element) { }
}

public sealed class AdjustRightInd : ReplacementProperty
{
    public AdjustRightInd(IReadOnlyXElement element) : base(element) { }
}

public sealed class AutoSpaceDe : ReplacementProperty
{
    public AutoSpaceDe(IReadOnlyXElement element) : base(element) { }
}

public sealed class AutoSpaceDn : ReplacementProperty
{
    public AutoSpaceDn(IReadOnlyXElement element) : base(element) { }
}

public sealed class Bidi : ReplacementProperty
{
    public Bidi(IReadOnlyXElement element) : base(element) { }
}

public sealed class CnfStyle : ReplacementProperty
{
    public CnfStyle(IReadOnlyXElement element) : base(element) { }
}

public sealed class ContextualSpacing : ReplacementProperty
{
    public ContextualSpacing(IReadOnlyXElement element) : base(element) { }
}

public sealed class DivId : ReplacementProperty
{
    public DivId(IReadOnlyXElement element) : base(element) { }
}

public sealed class FramePr : ReplacementProperty
{
    public FramePr(IReadOnlyXElement element) : base(element) { }
}

public sealed class Justification : ReplacementProperty
{
    public Justification(IReadOnlyXElement element) : base(element) { }
}

public sealed class KeepLines : ReplacementProperty
{
    public KeepLines(IReadOnlyXElement element) : base(element) { }
}

public sealed class KeepNext : ReplacementProperty
{
    public KeepNext(IReadOnlyXElement element) : base(element) { }
}

public sealed class Kinsoku : ReplacementProperty
{
    public Kinsoku(IReadOnlyXElement element) : base(element) { }
}

public sealed class MirrorIndents : ReplacementProperty
{
    public MirrorIndents(IReadOnlyXElement element) : base(element) { }
}

public sealed class OutlineLvl : ReplacementProperty
{
    public OutlineLvl(IReadOnlyXElement element) : base(element) { }
}

public sealed class OverflowPunct : ReplacementProperty
{
    public OverflowPunct(IReadOnlyXElement element) : base(element) { }
}

public sealed class PageBreakBefore : ReplacementProperty
{
    public PageBreakBefore(IReadOnlyXElement element) : base(element) { }
}

public sealed class Shd : ReplacementProperty
{
    public Shd(IReadOnlyXElement element) : base(element) { }
}

public sealed class SnapToGrid : ReplacementProperty
{
    public SnapToGrid(IReadOnlyXElement element) : base(element) { }
}

public sealed class SuppressAutoHyphens : ReplacementProperty
{
    public SuppressAutoHyphens(IReadOnlyXElement element) : base(element) { }
}

public sealed class SuppressLineNumbers : ReplacementProperty
{
    public SuppressLineNumbers(IReadOnlyXElement element) : base(element) { }
}

public sealed class SuppressOverlap : ReplacementProperty
{
    public SuppressOverlap(IReadOnlyXElement element) : base(element) { }
}

public sealed class TextAlignment : ReplacementProperty
{
    public TextAlignment(IReadOnlyXElement element) : base(element) { }
}

public sealed class TextboxTightWrap : ReplacementProperty
{
    public TextboxTightWrap(IReadOnlyXElement element) : base(element) { }
}

public sealed class TextDirection : ReplacementProperty
{
    public TextDirection(IReadOnlyXElement element) : base(element) { }
}

public sealed class TopLinePunct : ReplacementProperty
{
    public TopLinePunct(IReadOnlyXElement element) : base(element) { }
}

public sealed class WidowControl : ReplacementProperty
{
    public WidowControl(IReadOnlyXElement element) : base(element) { }
}

public sealed class WordWrap : ReplacementProperty
{
    public WordWrap(IReadOnlyXElement element) : base(element) { }
}

/// <summary>
/// Bdr is a single replacement property, while PBdr in MergedPropertyConstructors is built from its
/// child elements instead.
/// </summary>
public sealed class Bdr : ReplacementProperty
{
    public Bdr(IReadOnlyXElement element) : base(element) { }
}

public sealed class Color : ReplacementProperty
{
    public Color(IReadOnlyXElement element) : base(element) { }
}

public sealed class ComplexScript : ReplacementProperty
{
    public ComplexScript(IReadOnlyXElement element) : base(element) { }
}

public sealed class Dstrike : ReplacementProperty
{
    public Dstrike(IReadOnlyXElement element) : base(element) { }
}

public sealed class EastAsianLayout : ReplacementProperty
{
    public EastAsianLayout(IReadOnlyXElement element) : base(element) { }
}

public sealed class Effect : ReplacementProperty
{
    public Effect(IReadOnlyXElement element) : base(element) { }
}

public sealed class Em : ReplacementProperty
{
    public Em(IReadOnlyXElement element) : base(element) { }
}

public sealed class FitText : ReplacementProperty
{
    public FitText(IReadOnlyXElement element) : base(element) { }
}

public sealed class Highlight : ReplacementProperty
{
    public Highlight(IReadOnlyXElement element) : base(element) { }
}

public sealed class Kern : ReplacementProperty
{
    public Kern(IReadOnlyXElement element) : base(element) { }
}

public sealed class NoProof : ReplacementProperty
{
    public NoProof(IReadOnlyXElement element) : base(element) { }
}

public sealed class OMath : ReplacementProperty
{
    public OMath(IReadOnlyXElement element) : base(element) { }
}

public sealed class Position : ReplacementProperty
{
    public Position(IReadOnlyXElement element) : base(element) { }
}

public sealed class RFonts : ReplacementProperty
{
    public RFonts(IReadOnlyXElement element) : base(element) { }
}

public sealed class Rtl : ReplacementProperty
{
    public Rtl(IReadOnlyXElement element) : base(element) { }
}

public sealed class RunSpacing : ReplacementProperty
{
    public RunSpacing(IReadOnlyXElement element) : base(element) { }
}

public sealed class SpecVanish : ReplacementProperty
{
    public SpecVanish(IReadOnlyXElement element) : base(element) { }
}

/// <summary>
/// Sz and SzCs are separate replacement types, just as Bold and BoldComplexScript are separate
/// toggles, so each keeps its own value.
/// </summary>
public sealed class Sz : ReplacementProperty
{
    public Sz(IReadOnlyXElement element) : base(element) { }
}

public sealed class SzCs : ReplacementProperty
{
    public SzCs(IReadOnlyXElement element) : base(element) { }
}

public sealed class Underline : ReplacementProperty
{
    public Underline(IReadOnlyXElement element) : base(element) { }
}

public sealed class VertAlign : ReplacementProperty
{
    public VertAlign(IReadOnlyXElement element) : base(element) { }
}

public sealed class Width : ReplacementProperty
{
    public Width(IReadOnlyXElement element) : base(element) { }
}

public sealed class WebHidden : ReplacementProperty
{
    public WebHidden(IReadOnlyXElement element) : base(element) { }
}

/// <summary>
/// Ligatures through Props3D are replacement types like the ones above; none of them fixes a name,
/// so each is named by the element it is built from.
/// </summary>
public sealed class Ligatures : ReplacementProperty
{
    public Ligatures(IReadOnlyXElement element) : base(element) { }
}

public sealed class TextFill : ReplacementProperty
{
    public TextFill(IReadOnlyXElement element) : base(element) { }
}

/// <summary>
/// TextOutline is a replacement type named by its element, distinct from the toggle Outline above,
/// which always carries the fixed name w:outline.
/// </summary>
public sealed class TextOutline : ReplacementProperty
{
    public TextOutline(IReadOnlyXElement element) : base(element) { }
}

public sealed class Scene3D : ReplacementProperty
{
    public Scene3D(IReadOnlyXElement element) : base(element) { }
}

/// <summary>
/// Shadow2010 is a replacement type separate from the toggle Shadow; its name comes from its
/// element, not from a fixed w:shadow.
/// </summary>
public sealed class Shadow2010 : ReplacementProperty
{
    public Shadow2010(IReadOnlyXElement element) : base(element) { }
}

public sealed class NumForm : ReplacementProperty
{
    public NumForm(IReadOnlyXElement element) : base(element) { }
}

public sealed class NumSpacing : ReplacementProperty
{
    public NumSpacing(IReadOnlyXElement element) : base(element) { }
}

public sealed class StylisticSets : ReplacementProperty
{
    public StylisticSets(IReadOnlyXElement element) : base(element) { }
}

public sealed class Glow : ReplacementProperty
{
    public Glow(IReadOnlyXElement element) : base(element) { }
}

public sealed class Reflection : ReplacementProperty
{
    public Reflection(IReadOnlyXElement element) : base(element) { }
}

public sealed class Props3D : ReplacementProperty
{
    public Props3D(IReadOnlyXElement element) : base(element) { }
}

/// <summary>
/// The fifteen types from Aliases to Rsid go to StyleDefinitionProperties, a base separate from the
/// toggle, replacement and merged-attribute ones; like the replacement types they take their name
/// from the element they wrap.
/// </summary>
public sealed class Aliases : StyleDefinitionProperties
{
    public Aliases(IReadOnlyXElement element) : base(element) { }
}

public sealed class BasedOn : StyleDefinitionProperties
{
    public BasedOn(IReadOnlyXElement element) : base(element) { }
}

public sealed class Next : StyleDefinitionProperties
{
    public Next(IReadOnlyXElement element) : base(element) { }
}

public sealed class Link : StyleDefinitionProperties
{
    public Link(IReadOnlyXElement element) : base(element) { }
}

public sealed class AutoRedefine : StyleDefinitionProperties
{
    public AutoRedefine(IReadOnlyXElement element) : base(element) { }
}

public sealed class Hidden : StyleDefinitionProperties
{
    public Hidden(IReadOnlyXElement element) : base(element) { }
}

public sealed class UiPriority : StyleDefinitionProperties
{
    public UiPriority(IReadOnlyXElement element) : base(element) { }
}

public sealed class SemiHidden : StyleDefinitionProperties
{
    public SemiHidden(IReadOnlyXElement element) : base(element) { }
}

public sealed class UnhideWhenUsed : StyleDefinitionProperties
{
    public UnhideWhenUsed(IReadOnlyXElement element) : base(element) { }
}

public sealed class Personal : StyleDefinitionProperties
{
    public Personal(IReadOnlyXElement element) : base(element) { }
}

public sealed class PersonalCompose : StyleDefinitionProperties
{
    public PersonalCompose(IReadOnlyXElement element) : base(element) { }
}

public sealed class Locked : StyleDefinitionProperties
{
    public Locked(IReadOnlyXElement element) : base(element) { }
}

public sealed class QFormat : StyleDefinitionProperties
{
    public QFormat(IReadOnlyXElement element) : base(element) { }
}

public sealed class PersonalReply : StyleDefinitionProperties
{
    public PersonalReply(IReadOnlyXElement element) : base(element) { }
}

public sealed class Rsid : StyleDefinitionProperties
{
    public Rsid(IReadOnlyXElement element) : base(element) { }
}

/// <summary>
/// ParagraphSpacing and Lang are the two merged-attribute types in this file, and each has the same
/// pair of constructors that Indent has in MergedPropertyConstructors.
/// </summary>
public sealed class ParagraphSpacing : MergedAttributeProperty
{
    /// <summary>
    /// Reads the attributes off the element and keeps the element's own name, so a spacing read
    /// from a document carries whatever name that element had.
    /// </summary>
    public ParagraphSpacing(IReadOnlyXElement element) : base(element.Attributes(), element.Name) { }

    /// <summary>
    /// Builds a spacing from attributes alone under the fixed name w:spacing, the same shape Indent
    /// uses when GetEffectiveIndent wraps the attributes it picked in a new Indent.
    /// </summary>
    public ParagraphSpacing(IEnumerable<IReadOnlyXAttribute> attributes) : base(attributes, XNames.W.spacing) { }
}

/// <summary>
/// Lang follows the same two-constructor pattern, with w:lang as the fixed name when only
/// attributes are given.
/// </summary>
public sealed class Lang : MergedAttributeProperty
{
    public Lang(IReadOnlyXElement element) : base(element.Attributes(), element.Name) { }

    /// <summary>
    /// An empty attribute list still yields a property named w:lang; what an empty set means when
    /// properties merge is left to the base class.
    /// </summary>
    public Lang(IEnumerable<IReadOnlyXAttribute> attributes) : base(attributes, XNames.W.lang) { }
}
