/*
 * Holds a paragraph's w:pPr as typed style properties, each in a fixed slot whose index comes from
 * s_ordering, so serialised children follow the schema sequence. Instances come from parsing a pPr
 * element, from a list of properties, or from copying another instance with one property replaced.
 * A w:pPrChange child is parsed recursively into PreviousProperties and written back inside a
 * pPrChange when serialising. Merge combines left, right and default properties through the shared
 * merging extensions.
 */
using System.Collections.Generic;
using System.Linq;

using Lornetec.Docx.Format.Elements;
using Lornetec.Docx.Format.Utils;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;


namespace Lornetec.Docx.Format.Styles;

using Docx = Lornetec.Docx.Schema.XNames.W;

public class ParagraphProperties : StylePropertiesContainer
{
    private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(ParagraphProperties));

    internal override Ordering Ordering => s_ordering;

    /// <summary>
    /// The position in this list is the slot index used by Children, so inserting a type shifts
    /// every later index.
    /// </summary>
    private static readonly Ordering s_ordering = new()
    {
        // ref: https://learn.microsoft.com/en-us/dotnet/api/documentformat.openxml.wordprocessing.paragraphproperties?view=openxml-3.2.0#elements
        typeof(PStyle),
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

        // e.g. https://learn.microsoft.com/en-us/dotnet/api/documentformat.openxml.wordprocessing.paragraphproperties?view=openxml-3.2.0#documentformat-openxml-wordprocessing-paragraphproperties
        //  seems to place this after the more modern 'DivId' element above
        typeof(Collapsed),
    };

    /// <summary>
    /// These children are skipped before property creation, so they are never logged as unhandled.
    /// </summary>
    private static readonly ISet<XName> s_notConsideredAsPropertyNames = new HashSet<XName>
    {
        Docx.rPr, // All paragraphs in a document end with a run, whose properties are specified by 'rPr'
        Docx.sectPr, // A paragraph that is the last thing in a section contains section properties
    };

    private readonly ParagraphProperties? _previousProperties;

    public ParagraphProperties? PreviousProperties => _previousProperties;

    private ParagraphProperties(IReadOnlyXElement pPr)
    {
        Assert.That(pPr.Name == Docx.pPr, "pPr.Name == W.pPr");

        // If two children map to the same type, the later one is written to the same slot.
        foreach (var child in pPr.Elements().Where(
            e => !s_notConsideredAsPropertyNames.Contains(e.Name))
        )
        {
            // A property is kept only when the factory can create it and its type has a slot in
            // the ordering.
            if (
                StylePropertyFactory.TryCreate(child, out var prop)
                && s_ordering.TryGetOrderingOf(prop, out var index)
            )
            {
                Children[index] = prop;
            }
            else if (child.Name == Docx.pPrChange)
            {
                // The nested pPr holds the properties before the tracked change; if it is absent,
                // From returns Empty.
                _previousProperties = From(child.Element(Docx.pPr));
            }
            else
            {
                // Unrecognised children are only logged and are left out of ToXElement output.
                _log.Warn($"Unhandled paragraph property: {child.Name}");
            }
        }
    }

    /// <summary>
    /// Properties built this way carry no PreviousProperties, so Merge results lose any tracked
    /// change.
    /// </summary>
    private ParagraphProperties(IEnumerable<StyleProperty> properties)
    {
        foreach (var p in properties)
        {
            int index = s_ordering.Of(p);
            Children[index] = p;
        }
    }

    /// <summary>
    /// The base copy keeps every other slot; only the replacement's slot is overwritten, and the
    /// tracked change is carried over.
    /// </summary>
    private ParagraphProperties(ParagraphProperties other, StyleProperty replacement)
        : base(other)
    {
        int index = s_ordering.Of(replacement);
        Children[index] = replacement;
        _previousProperties = other.PreviousProperties;
    }

    public static ParagraphProperties From(IReadOnlyXElement? pPr)
        => pPr is null ? Empty : new ParagraphProperties(pPr);

    public static ParagraphProperties From(IEnumerable<StyleProperty> styleProperties)
        => new(styleProperties);

    public ParagraphProperties With(StyleProperty property)
        => new(this, property);

    /// <summary>
    /// A new instance is built on every access from an empty pPr element.
    /// </summary>
    public static ParagraphProperties Empty
        => new(new XElement(Docx.pPr));

    public static ParagraphProperties Merge(
        ParagraphProperties? left,
        ParagraphProperties? right,
        ParagraphProperties? defaults,
        MergeStylePropertiesMethod mergingMethod
    ) => new(StylePropertyMergingExtensions.Merge(left, right, defaults, mergingMethod));

    /// <summary>
    /// Properties are emitted first and pPrChange last, with the earlier properties nested inside
    /// it as their own pPr.
    /// </summary>
    public override XElement ToXElement()
    {
        var pPr = new XElement(Docx.pPr);
        pPr.Add(Properties.Select(e => e.ToXElement()));
        if (PreviousProperties is not null)
            pPr.Add(new XElement(Docx.pPrChange, PreviousProperties.ToXElement()));
        return pPr;
    }
}
