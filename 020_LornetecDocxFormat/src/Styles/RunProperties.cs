/*
 * Builds an ordered set of run-level formatting properties from a w:rPr element or from property
 * lists, and writes it back as XML. Parsing sends each child element through StylePropertyFactory
 * and the static ordering to a numbered slot in Children. A w:rPrChange child is parsed
 * recursively into the previous properties, which ToXElement writes after the ordered ones. New
 * values come from new instances: With returns a copy with one property replaced, and Merge
 * combines three sources into a fresh instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Format.Elements;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;
using log4net;

namespace Lornetec.Docx.Format.Styles;

/// <summary>
///   This maps to the <c>CT_ParaRPr</c> complex type: https://learn.microsoft.com/en-us/dotnet/api/documentformat.openxml.wordprocessing.paragraphmarkrunproperties
/// </summary>
public class RunProperties : StylePropertiesContainer
{
    /// <summary>
    /// Properties recorded inside a w:rPrChange child. This is null when the source had none, and
    /// the With constructor carries it over.
    /// </summary>
    private readonly RunProperties _previousRunProperties;
    private RunProperties PreviousRunProperties => _previousRunProperties;

    private static readonly ILog Logger = LogManager.GetLogger(typeof(RunProperties));

    #region Static

    /// <summary>
    /// Ordering as per [Schema | http://schemas.openxmlformats.org/wordprocessingml/2006/main/documentation/wml:EG_RPrBase]
    /// </summary>
    private static readonly Ordering PropertyOrdering = new()
    {
        typeof(RStyle),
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
        typeof(Scene3D),
        typeof(Props3D)
    };

    #endregion

    #region Object lifecycle

    private RunProperties(IReadOnlyXElement rPr)
    {
        // Callers must pass a w:rPr element; any other element name fails this assertion.
        Assert.That(rPr.Name == XNames.W.rPr, $"{nameof(rPr)}.{nameof(rPr.Name)} == {nameof(XNames.W)}.{nameof(XNames.W.rPr)}");

        foreach (var e in rPr.Elements())
        {
            // A child is stored only when the factory recognises it and the ordering has a
            // position for it; otherwise it falls through to the rPrChange or warning branches.
            // Two children of the same property type map to the same position, so the later one
            // overwrites the earlier.
            if (StylePropertyFactory.TryCreate(e, out var property) &&
                PropertyOrdering.TryGetOrderingOf(property, out var position))
            {
                Children[position] = property;
            }
            else if (e.Name == XNames.W.rPrChange)
            {
                // If rPrChange has no inner rPr, From returns Empty rather than null, so
                // ToXElement still writes an rPrChange wrapping an empty rPr.
                _previousRunProperties = From(e.Element(XNames.W.rPr));
            }
            else
            {
                // Unrecognised elements are only logged and never placed in Children.
                Logger.Warn($"Unhandled run property: {e.Name}");
            }
        }
    }

    /// <summary>
    /// This private constructor allows us to construct a new instance based on the provided values, without requiring another object.
    /// E.g., computing the effective document style.
    /// </summary>
    private RunProperties(IEnumerable<StyleProperty> properties)
    {
        foreach (var style in properties)
        {
            // Unlike the parsing constructor, this one does not check that the property has a
            // position before calling Of. As with parsing, duplicates of one type leave only the
            // last.
            var index = PropertyOrdering.Of(style);
            Children[index] = style;
        }
    }

    private RunProperties(RunProperties other, StyleProperty replacement)
        : base(other)
    {
        // Only the replacement's slot is written here, and the rPrChange history from other is
        // carried over.
        _previousRunProperties = other._previousRunProperties;
        var index = PropertyOrdering.Of(replacement);
        Children[index] = replacement;
    }

    public static RunProperties From(IReadOnlyXElement? rPr)
    {
        // A null element gives Empty rather than null, so both branches return an instance.
        return rPr != null ? new RunProperties(rPr) : Empty;
    }

    /// <summary>
    /// Constructs an ordered run properties collection from the properties provided.
    /// </summary>
    public static RunProperties From(IEnumerable<StyleProperty> styleProperties)
    {
        return new RunProperties(styleProperties);
    }

    public RunProperties With(StyleProperty property)
    {
        return new RunProperties(this, property);
    }

    /// <summary>
    /// A new empty instance is built on every access, so callers never share one Empty object.
    /// </summary>
    public static RunProperties Empty => new(new XElement(XNames.W.rPr));

    #endregion

    internal override Ordering Ordering => PropertyOrdering;

    public override XElement ToXElement()
    {
        var element = new XElement(XNames.W.rPr);

        element.Add(Properties.Select(e => e.ToXElement()));

        // The history goes last, after the ordered properties, as an rPrChange wrapping the
        // previous rPr.
        if (PreviousRunProperties is not null)
        {
            element.Add(new XElement(XNames.W.rPrChange, PreviousRunProperties.ToXElement()));
        }

        return element;
    }

    public static RunProperties Merge(
        RunProperties? left, RunProperties? right, RunProperties? docDefaults, MergeStylePropertiesMethod mergingMethod
    )
    {
        // The properties returned by the merge are placed by the ordering constructor, so the
        // result is in schema order whatever order they arrive in. The result also carries no
        // rPrChange history.
        var mergedProperties = StylePropertyMergingExtensions.Merge(left, right, docDefaults, mergingMethod);

        return new RunProperties(mergedProperties);
    }
}
