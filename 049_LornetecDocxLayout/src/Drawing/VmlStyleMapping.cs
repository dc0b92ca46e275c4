/*
 * Maps a VML shape's CSS style dictionary and its wrap element onto the floating-anchor model:
 * position frame, alignment and offset per axis, wrap mode, a traced wrap polygon, wrap distances
 * and wrap side. The methods share no state. MapVmlWrapPolygon needs the wrap mode already
 * decided, such as the value MapVmlWrap returns, because it produces an outline only for tight or
 * through wrapping.
 */
using DocumentFormat.OpenXml;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Drawing;

internal static class VmlStyleMapping
{
    public static FloatingAnchorPosition MapVmlPosition(IReadOnlyDictionary<string, string> style, bool horizontal)
    {
        var align = style.GetValueOrDefault(horizontal ? "mso-position-horizontal" : "mso-position-vertical");
        var frame = VmlRelative(style.GetValueOrDefault(horizontal ? "mso-position-horizontal-relative" : "mso-position-vertical-relative"), horizontal);
        var alignment = DrawingXml.ParseAlignment(align);
        // Any alignment other than an explicit offset ignores the margin and left or top lengths,
        // so the offset is zero.
        if (alignment != FloatingAlignment.Offset) return new(frame, alignment, 0);
        // margin-left or margin-top wins; if it is missing or unparsable, left or top is tried,
        // and failing both the offset is 0.
        var raw = VmlCss.LengthToPoints(style.GetValueOrDefault(horizontal ? "margin-left" : "margin-top")) ?? VmlCss.LengthToPoints(style.GetValueOrDefault(horizontal ? "left" : "top")) ?? 0;
        return new(frame, FloatingAlignment.Offset, raw);
    }

    /// <summary>
    /// A missing or unknown value lands on the same frame as "text": the column horizontally and
    /// the paragraph vertically.
    /// </summary>
    private static FloatingRelativeFrom VmlRelative(string? value, bool horizontal) => value switch
    {
        "page" => FloatingRelativeFrom.Page,
        "margin" => FloatingRelativeFrom.Margin,
        "text" => horizontal ? FloatingRelativeFrom.Column : FloatingRelativeFrom.Paragraph,
        "char" => FloatingRelativeFrom.Character,
        "line" => FloatingRelativeFrom.Line,
        "left-margin-area" => FloatingRelativeFrom.LeftMargin,
        "right-margin-area" => FloatingRelativeFrom.RightMargin,
        "top-margin-area" => FloatingRelativeFrom.TopMargin,
        "bottom-margin-area" => FloatingRelativeFrom.BottomMargin,
        "inner-margin-area" => FloatingRelativeFrom.InsideMargin,
        "outer-margin-area" => FloatingRelativeFrom.OutsideMargin,
        _ => horizontal ? FloatingRelativeFrom.Column : FloatingRelativeFrom.Paragraph,
    };

    /// <summary>
    /// With no wrap element there is no wrapping. A wrap element whose type is missing or unknown
    /// gives no wrapping when the shape is page-anchored or behind text, and square wrapping
    /// otherwise.
    /// </summary>
    public static FloatingWrap MapVmlWrap(OpenXmlElement? wrap, bool pageAnchored, bool behind) => wrap is null ? FloatingWrap.None : DrawingXml.Attr(wrap, "type") switch
    {
        "square" => FloatingWrap.Square,
        "tight" => FloatingWrap.Tight,
        "through" => FloatingWrap.Through,
        "topAndBottom" => FloatingWrap.TopAndBottom,
        "none" => FloatingWrap.None,
        _ => pageAnchored || behind ? FloatingWrap.None : FloatingWrap.Square,
    };

    /// <summary>
    /// VML's <c>wrapcoords</c> traced outline as a wrap polygon.  The VML path is
    /// in shape coordinates: <c>coordorigin</c> is the shape coordinate at its
    /// top-left and <c>coordsize</c> the coordinate span, so <c>min(0,0)~max(1,1)</c>
    /// is the image rectangle.  Only tight and through wrapping use the outline.
    /// </summary>
    public static FloatingWrapPolygon? MapVmlWrapPolygon(OpenXmlElement shape, FloatingWrap wrap)
    {
        if (wrap is not (FloatingWrap.Tight or FloatingWrap.Through)) return null;
        if (DrawingXml.Attr(shape, "wrapcoords") is not { } coords) return null;
        var origin = VmlCoords.VmlCoordOrigin(DrawingXml.Attr(shape, "coordorigin")) ?? (0.0, 0.0);
        // Each side of the coordinate span defaults to 21600 when coordsize is absent.
        var size = VmlCoords.VmlPair(DrawingXml.Attr(shape, "coordsize")) ?? (21600.0, 21600.0);
        var (ox, oy) = origin;
        var (sw, sh) = size;
        // A zero or negative span is rejected here, since it is the divisor for every point below.
        if (sw <= 0 || sh <= 0) return null;

        // Coordinates may be separated by spaces, commas or tabs. An odd trailing token is dropped
        // by the loop's i + 1 bound.
        var tokens = coords.Split([' ', ',', '\t'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        var points = new List<FloatingWrapPoint>();
        for (var i = 0; i + 1 < tokens.Length; i += 2)
        {
            // One unparsable coordinate discards the whole polygon rather than skipping the point.
            if (VmlCss.Number(tokens[i]) is not { } x || VmlCss.Number(tokens[i + 1]) is not { } y) return null;
            // Worked example: origin (0,0) and size 21600x21600 map the point (10800, 21600) to
            // (0.5, 1.0).
            points.Add(new((x - ox) / sw, (y - oy) / sh));
        }

        // A traced outline ends where it starts; the closing point is implicit.
        if (points.Count > 1 && points[^1] == points[0]) points.RemoveAt(points.Count - 1);

        // After the implicit closing point is removed, fewer than three points cannot enclose an
        // area, so null is returned.
        return points.Count < 3 ? null : new FloatingWrapPolygon(points);
    }

    /// <summary>
    /// The VML wrap distances in points.  A missing side falls back to 9pt on
    /// the left and right and to none above and below.
    /// </summary>
    public static FloatingDistances MapVmlWrapDistances(IReadOnlyDictionary<string, string> style)
    {
        // Gap uses the fallback for a key that is missing and for one whose length cannot be
        // parsed.
        static double Gap(IReadOnlyDictionary<string, string> s, string key, double fallback) => VmlCss.LengthToPoints(s.GetValueOrDefault(key)) ?? fallback;
        var top = Gap(style, "mso-wrap-distance-top", 0);
        var bottom = Gap(style, "mso-wrap-distance-bottom", 0);
        // The distances are passed in the order left, top, right, bottom.
        return new(Gap(style, "mso-wrap-distance-left", 9), top, Gap(style, "mso-wrap-distance-right", 9), bottom);
    }

    /// <summary>
    /// A null wrap element, or a missing or unrecognised side, means text wraps on both sides.
    /// </summary>
    public static FloatingWrapSide MapVmlWrapSide(OpenXmlElement? wrap) => DrawingXml.Attr(wrap, "side") switch
    {
        "left" => FloatingWrapSide.Left,
        "right" => FloatingWrapSide.Right,
        "largest" => FloatingWrapSide.Largest,
        _ => FloatingWrapSide.Both,
    };
}
