/*
 * Turns a DrawingML anchor's children into layout values: horizontal or vertical placement, wrap
 * mode with its side and optional outline, effect-extent distances, and relative-size percentages.
 * ResolvePosition finds a position element either directly under the anchor or inside an
 * AlternateContent branch, then ParsePosition picks alignment, a percentage offset or an absolute
 * offset, in that order of priority. ParseWrap takes the first wrap child and, only for tight or
 * through wrapping, reads its polygon as fractions of the bounding box. ParseRelativeFrom is
 * shared by position and size parsing and supplies a default for each axis. Every method is static
 * and stateless and reads XML through DrawingXml helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Drawing;

/// <summary>
/// Reads a floating DrawingML object's placement from its DrawingML anchor element.
/// </summary>
internal static class DrawingMlPositionParser
{
    /// <summary>
    /// DrawingML expresses wrap-polygon vertices in 1/21600ths of the bounding box.
    /// </summary>
    internal const double WrapPolygonSpace = 21600;

    /// <summary>
    /// Reads one of the anchor's <c>positionH</c>/<c>positionV</c> elements, resolving an
    /// <c>mc:AlternateContent</c> wrapper to its most faithful branch (<c>Choice</c> when the
    /// <c>wp14</c> extension namespace is understood, else <c>Fallback</c>).
    /// </summary>
    internal static FloatingAnchorPosition? ResolvePosition(OpenXmlElement anchor, string positionName, bool horizontal)
    {
        // A direct child takes precedence over any AlternateContent copy, so wrapped branches are
        // consulted only when the plain element is absent.
        var position = DrawingXml.DirectChild(anchor, positionName);
        if (position != null)
        {
            return ParsePosition(position, horizontal);
        }

        // Alternates are tried in document order; the first one that yields a position from its
        // Choice or Fallback wins, and an alternate with neither is skipped.
        foreach (var alternate in anchor.ChildElements.Where(e => e.LocalName == "AlternateContent"))
        {
            // Only a Choice whose Requires attribute is exactly "wp14" counts; a Choice requiring
            // anything else is passed over in favour of the Fallback.
            var choice = alternate.ChildElements.Where(c => c.LocalName == "Choice" && DrawingXml.Attr(c, "Requires") == "wp14")
                .Select(c => DrawingXml.DirectChild(c, positionName))
                .FirstOrDefault(p => p != null);
            if (choice != null)
            {
                return ParsePosition(choice, horizontal);
            }

            var fallback = alternate.ChildElements.Where(c => c.LocalName == "Fallback")
                .Select(c => DrawingXml.DirectChild(c, positionName))
                .FirstOrDefault(p => p != null);
            if (fallback != null)
            {
                return ParsePosition(fallback, horizontal);
            }
        }

        // Null means no position of this name exists anywhere under the anchor, so the caller
        // decides the default.
        return null;
    }

    private static FloatingAnchorPosition ParsePosition(OpenXmlElement position, bool horizontal)
    {
        // relativeFrom is read before branching so every return carries it; a missing or unknown
        // value falls back by axis.
        var relative = ParseRelativeFrom(DrawingXml.Attr(position, "relativeFrom"), horizontal);
        var align = DrawingXml.DirectChild(position, "align");
        // Alignment wins over any offset element in the same position, and its offset is reported
        // as 0.
        if (align != null)
        {
            return new FloatingAnchorPosition(relative, DrawingXml.ParseAlignment(align.InnerText), 0);
        }

        // A horizontal/vertical percentage placement (ECMA-376 Part 1 21.4.2.13): left/top edge
        // at a percentage of the anchoring element's size on that axis.
        var pct = horizontal ? "pctPosHOffset" : "pctPosVOffset";
        var percent = DrawingXml.DirectChild(position, pct);
        if (percent != null)
        {
            var ratio = DrawingXml.Percent(percent.InnerText);
            // A percentage that yields no ratio falls through to posOffset instead of producing a
            // percentage placement.
            if (ratio != null)
            {
                return new FloatingAnchorPosition(relative, FloatingAlignment.Offset, 0) { OffsetPercent = ratio };
            }
        }

        var posOffset = DrawingXml.DirectChild(position, "posOffset");
        // posOffset holds EMUs and is converted to points; a missing element gives an offset of 0.
        var offsetPt = posOffset == null ? 0 : DrawingXml.EmuToPt(DrawingXml.ParseLong(posOffset.InnerText));
        return new FloatingAnchorPosition(relative, FloatingAlignment.Offset, offsetPt);
    }

    /// <summary>Reads the <c>wp:effectExtent</c> stroke allowance.</summary>
    internal static FloatingDistances ParseEffectExtent(OpenXmlElement? effectExtent)
        => effectExtent == null
            ? FloatingDistances.Zero
            : new FloatingDistances(
                DrawingXml.EmuToPt(DrawingXml.AttrLong(effectExtent, "l")),
                DrawingXml.EmuToPt(DrawingXml.AttrLong(effectExtent, "t")),
                DrawingXml.EmuToPt(DrawingXml.AttrLong(effectExtent, "r")),
                DrawingXml.EmuToPt(DrawingXml.AttrLong(effectExtent, "b")));

    /// <summary>Reads the wrap mode from the anchor element's wrap child.</summary>
    internal static (FloatingWrap Mode, FloatingWrapSide Side, FloatingWrapPolygon? Polygon) ParseWrap(OpenXmlElement anchor)
    {
        // Only the first wrap child counts; with none, the mode is None.
        var wrap = anchor.ChildElements.FirstOrDefault(c => c.LocalName is
            "wrapNone" or "wrapSquare" or "wrapTight" or "wrapThrough" or "wrapTopAndBottom");
        var mode = wrap?.LocalName switch
        {
            "wrapSquare" => FloatingWrap.Square,
            "wrapTight" => FloatingWrap.Tight,
            "wrapThrough" => FloatingWrap.Through,
            "wrapTopAndBottom" => FloatingWrap.TopAndBottom,
            _ => FloatingWrap.None,
        };
        // Any wrapText value other than the three listed, including a missing one, gives Both.
        var side = DrawingXml.Attr(wrap, "wrapText") switch
        {
            "left" => FloatingWrapSide.Left,
            "right" => FloatingWrapSide.Right,
            "largest" => FloatingWrapSide.Largest,
            _ => FloatingWrapSide.Both,
        };

        FloatingWrapPolygon? polygon = null;
        // A polygon is read only for Tight and Through; other modes return a null polygon even if
        // the XML has one.
        if (mode is FloatingWrap.Tight or FloatingWrap.Through && wrap != null)
        {
            polygon = ParseWrapPolygon(DrawingXml.DirectChild(wrap, "wrapPolygon"));
        }

        return (mode, side, polygon);
    }

    /// <summary>Reads a <c>wp:wrapPolygon</c> element into a closed outline.</summary>
    internal static FloatingWrapPolygon? ParseWrapPolygon(OpenXmlElement? wrapPolygon)
    {
        if (wrapPolygon == null)
        {
            return null;
        }

        var points = new List<FloatingWrapPoint>();
        foreach (var point in wrapPolygon.ChildElements)
        {
            // Children other than start and lineTo are skipped; vertices keep their document
            // order.
            if (point.LocalName is not ("start" or "lineTo"))
            {
                continue;
            }

            // A vertex for which AttrLong yields no x or no y is dropped without rejecting the
            // whole polygon.
            if (DrawingXml.AttrLong(point, "x") is { } x && DrawingXml.AttrLong(point, "y") is { } y)
            {
                // Dividing by 21600 turns coordinates into fractions of the bounding box: x=10800,
                // y=21600 becomes (0.5, 1.0).
                points.Add(new FloatingWrapPoint(x / WrapPolygonSpace, y / WrapPolygonSpace));
            }
        }

        // The polygon is closed implicitly; a trailing point just repeats the start.
        if (points.Count > 1 && points[^1] == points[0])
        {
            // Only one trailing duplicate is removed: start(0,0), lineTo(21600,0),
            // lineTo(21600,21600), lineTo(0,0) leaves three vertices.
            points.RemoveAt(points.Count - 1);
        }

        // Fewer than three vertices enclose no area, so the result is null, the same as having no
        // polygon.
        return points.Count < 3 ? null : new FloatingWrapPolygon(points);
    }

    /// <summary>Reads the <c>wp14:sizeRelH</c>/<c>wp14:sizeRelV</c> width/height allowances.</summary>
    internal static FloatingRelativeSize? ParseRelativeSize(OpenXmlElement anchor)
    {
        var sizeRelH = DrawingXml.DirectChild(anchor, "sizeRelH");
        var sizeRelV = DrawingXml.DirectChild(anchor, "sizeRelV");
        // Either axis may appear alone; the missing axis keeps a null origin and a null
        // percentage.
        if (sizeRelH == null && sizeRelV == null)
        {
            return null;
        }

        FloatingRelativeFrom? widthFrom = sizeRelH == null ? null : ParseRelativeFrom(DrawingXml.Attr(sizeRelH, "relativeFrom"), true);
        var widthPercent = RelativeSizePercent(sizeRelH, "pctWidth");
        FloatingRelativeFrom? heightFrom = sizeRelV == null ? null : ParseRelativeFrom(DrawingXml.Attr(sizeRelV, "relativeFrom"), false);
        var heightPercent = RelativeSizePercent(sizeRelV, "pctHeight");
        return new FloatingRelativeSize(widthFrom, widthPercent, heightFrom, heightPercent);
    }

    private static double? RelativeSizePercent(OpenXmlElement? sizeRel, string measure)
    {
        // FirstDescendant finds the measure anywhere under sizeRel, not only as a direct child.
        var pct = sizeRel == null ? null : DrawingXml.FirstDescendant(sizeRel, measure);
        if (pct == null)
        {
            return null;
        }

        // A thousandths-of-a-percent string like "33010" is 33.01%.
        const double thousandths = 1000;
        // When PercentThousandths yields null, the percentage stays null rather than becoming 0.
        var value = DrawingXml.PercentThousandths(pct.InnerText);
        return value == null ? null : value.Value / thousandths;
    }

    /// <summary>
    /// Missing or unknown values default to Column horizontally and Paragraph vertically; sizeRelH
    /// with no relativeFrom therefore gives Column.
    /// </summary>
    private static FloatingRelativeFrom ParseRelativeFrom(string? value, bool horizontal)
        => value switch
        {
            "page" => FloatingRelativeFrom.Page,
            "margin" => FloatingRelativeFrom.Margin,
            "column" => FloatingRelativeFrom.Column,
            "character" => FloatingRelativeFrom.Character,
            "paragraph" => FloatingRelativeFrom.Paragraph,
            "line" => FloatingRelativeFrom.Line,
            "leftMargin" => FloatingRelativeFrom.LeftMargin,
            "rightMargin" => FloatingRelativeFrom.RightMargin,
            "topMargin" => FloatingRelativeFrom.TopMargin,
            "bottomMargin" => FloatingRelativeFrom.BottomMargin,
            "insideMargin" => FloatingRelativeFrom.InsideMargin,
            "outsideMargin" => FloatingRelativeFrom.OutsideMargin,
            _ => horizontal ? FloatingRelativeFrom.Column : FloatingRelativeFrom.Paragraph,
        };
}
