/*
 * Applies a redline text style to a run's w:rPr element. FormatRunProperties checks each part of
 * RedlineTextStyle (emphasis flags, highlight, text colour, underline, strikethrough). For each
 * part that is set, it builds the matching WordprocessingML element and passes it to
 * InsertOrReplaceInWmlOrder, which places it according to the CT_RPr child order. Parts left at
 * None or without a value add nothing to rPr.
 */
using System.Collections.Generic;
using System.Drawing;
using Lornetec.Docx.Common.Settings;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Processor;

public static class RedlineRunFormatter
{
    public static void FormatRunProperties(
        XElement rPr,
        RedlineTextStyle style)
    {
        // Callers must pass the rPr element itself, not the run.
        Assert.That(rPr.Name == XNames.W.rPr, "rPr.Name == W.rPr");

        if (style.Emphasis != TextEmphasis.None)
        {
            foreach (var styleProperty in GetEmphasisPropertyElements(style.Emphasis))
            {
                rPr.InsertOrReplaceInWmlOrder(styleProperty, XNames.W.CT_RPr);
            }
        }

        if (style.HighlightColour.HasValue)
        {
            rPr.InsertOrReplaceInWmlOrder(
                CreateHighlightElement(style.HighlightColour.Value),
                XNames.W.CT_RPr);
        }

        if (style.TextColor.HasValue)
        {
            rPr.InsertOrReplaceInWmlOrder(
                CreateTextColorElement(style.TextColor.Value),
                XNames.W.CT_RPr);
        }

        if (style.Underline != UnderlineStyle.None)
        {
            rPr.InsertOrReplaceInWmlOrder(
                CreateUnderlineElement(style.Underline),
                XNames.W.CT_RPr);
        }

        if (style.Strikethrough != StrikethroughStyle.None)
        {
            rPr.InsertOrReplaceInWmlOrder(
                CreateStrikethroughElement(style.Strikethrough),
                XNames.W.CT_RPr);
        }
    }

    /// <summary>
    /// Highlight is written as clear shading with a fill colour because w:shd takes any hex RGB
    /// value, while w:highlight only accepts named colours. The colour is written as hex digits
    /// without a leading hash.
    /// </summary>
    private static XElement CreateHighlightElement(Color colour)
    {
        return new XElement(
            XNames.W.shd,
            new XAttribute(XNames.W.val, "clear"),
            new XAttribute(XNames.W.color, "auto"),
            new XAttribute(XNames.W.fill, colour.ToHexRgb(leadingHash: false)));
    }

    private static XElement CreateTextColorElement(Color colour)
    {
        return new XElement(
            XNames.W.color,
            new XAttribute(XNames.W.val, colour.ToHexRgb(leadingHash: false)));
    }

    /// <summary>
    /// Only the three listed styles map to w:u values. None is filtered out by the caller, and any
    /// other value throws.
    /// </summary>
    private static XElement CreateUnderlineElement(UnderlineStyle style)
    {
        return style switch
        {
            UnderlineStyle.SingleLine => new XElement(
                XNames.W.u,
                new XAttribute(XNames.W.val, "single")),
            UnderlineStyle.DoubleLine => new XElement(
                XNames.W.u,
                new XAttribute(XNames.W.val, "double")),
            UnderlineStyle.Thick => new XElement(
                XNames.W.u,
                new XAttribute(XNames.W.val, "thick")),
            _ => throw new System.ArgumentOutOfRangeException(
                nameof(style),
                style,
                "unhandled underline style")
        };
    }

    /// <summary>
    /// Single and double strikethrough are separate elements (w:strike and w:dstrike) rather than
    /// values of one element.
    /// </summary>
    private static XElement CreateStrikethroughElement(StrikethroughStyle style)
    {
        return style switch
        {
            StrikethroughStyle.SingleLine => new XElement(XNames.W.strike),
            StrikethroughStyle.DoubleLine => new XElement(XNames.W.dstrike),
            _ => throw new System.ArgumentOutOfRangeException(
                nameof(style),
                style,
                "unhandled underline style")
        };
    }

    /// <summary>
    /// Emphasis is a flags value, so Bold and Italic can both be yielded for one style. Each is
    /// written with val "1" so it is explicitly switched on.
    /// </summary>
    private static IEnumerable<XElement> GetEmphasisPropertyElements(TextEmphasis emphasis)
    {
        if (emphasis.HasFlag(TextEmphasis.Bold))
        {
            yield return new XElement(
                XNames.W.b,
                new XAttribute(XNames.W.val, "1"));
        }

        if (emphasis.HasFlag(TextEmphasis.Italic))
        {
            yield return new XElement(
                XNames.W.i,
                new XAttribute(XNames.W.val, "1"));
        }
    }
}
