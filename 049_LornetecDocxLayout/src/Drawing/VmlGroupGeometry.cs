using DocumentFormat.OpenXml;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Drawing;

/// <summary>
/// Translation of VML group coordinate maps (<c>coordorigin</c>/<c>coordsize</c>) into
/// outer layout space so child shapes can be laid out exactly like top-level shapes.
/// </summary>
internal static class VmlGroupGeometry
{
    /// <summary>
    /// Shape-like VML elements whose geometry may be interpreted inside a legacy group map.
    /// </summary>
    public static bool IsVmlGroupChild(OpenXmlElement element) => 
        DrawingXml.IsVmlShapeLike(element);

    /// <summary>
    /// Builds a coordinate map from a VML group's <c>coordorigin</c> / <c>coordsize</c>
    /// plus the group's physical size. Falls back to identity mapping when the
    /// coordinate attributes are absent.
    /// </summary>
    public static VmlCoordinateMap VmlGroupMap(OpenXmlElement group, double widthPoints, double heightPoints)
    {
        // A missing or unparsable coordorigin puts the inner origin at 0,0, so child coordinates
        // are taken as offsets from the group's top-left.
        var (originX, originY) = VmlCoords.VmlCoordOrigin(DrawingXml.Attr(group, "coordorigin")) ?? (0d, 0d);
        // A missing coordsize makes the inner space equal to the physical size, which gives a
        // scale of exactly 1 in both axes.
        var (sizeX, sizeY) = VmlCoords.VmlPair(DrawingXml.Attr(group, "coordsize")) ?? (widthPoints, heightPoints);
        // A zero or negative coordsize extent is replaced by the physical size rather than
        // rejected, so the map always divides by a positive extent. Example: coordsize "0,500" on
        // a 100x50 pt group gives ScaleX 1 and ScaleY 0.1.
        return new VmlCoordinateMap(
            originX,
            originY,
            sizeX <= 0 ? widthPoints : sizeX,
            sizeY <= 0 ? heightPoints : sizeY,
            widthPoints,
            heightPoints);
    }

    /// <summary>Computes the outer-space bounds (in points) for a child VML element within a group, using the group's coordinate map.</summary>
    /// <param name="child">The VML child element (e.g., <c>v:rect</c>, <c>v:line</c>, custom shape).</param>
    /// <param name="map">The coordinate map derived from the group's <c>coordorigin</c>, <c>coordsize</c>, and physical size.</param>
    /// <returns>The axis-aligned bounding box in outer layout space, or <c>null</c> if geometry cannot be computed (e.g., missing width or height).</returns>
    /// <remarks>Lines use both <c>from</c> and <c>to</c> attributes when present; other shapes use <c>style</c> left/top/width/height. Collaborates with <see cref="VmlCss.ParseStyle"/> and <see cref="VmlCoords.VmlPair"/> for attribute parsing.</remarks>
    public static ChildFrame? VmlChildFrame(OpenXmlElement child, VmlCoordinateMap map)
    {
        // A line that has both from and to is sized from its endpoints; if either is missing or
        // malformed it falls through to the style box like any other shape.
        if (child.LocalName == "line")
        {
            if (VmlLineBox(child) is { } lineBox)
                return map.Map(lineBox.X, lineBox.Y, lineBox.Width, lineBox.Height);
        }

        // The left/top properties win over margin-left/margin-top, and when neither is present the
        // child sits at the group origin, which maps to 0 in outer space.
        var style = VmlCss.ParseStyle(DrawingXml.Attr(child, "style"));
        var originX = VmlCss.LengthToPoints(style.GetValueOrDefault("left"))
                      ?? VmlCss.LengthToPoints(style.GetValueOrDefault("margin-left"))
                      ?? map.OriginX;
        var originY = VmlCss.LengthToPoints(style.GetValueOrDefault("top"))
                      ?? VmlCss.LengthToPoints(style.GetValueOrDefault("margin-top"))
                      ?? map.OriginY;
        // Width and height have no fallback: without both the child has no frame and null is
        // returned, while a missing left or top alone is tolerated.
        var width = VmlCss.LengthToPoints(style.GetValueOrDefault("width"));
        var height = VmlCss.LengthToPoints(style.GetValueOrDefault("height"));
        return width is { } w && height is { } h
            ? map.Map(originX, originY, w, h)
            : null;
    }

    /// <summary>Axis-aligned bounding box of a VML <c>line</c> element's <c>from</c> and <c>to</c> endpoints.</summary>
    /// <param name="line">A VML element with <c>from</c> and <c>to</c> attributes (e.g., <c>v:line</c>).</param>
    /// <returns>A tuple (X, Y, Width, Height) representing the bounding box, or <c>null</c> if endpoints are malformed.</returns>
    /// <remarks>Used for child geometry in group coordinate translation. Collaborates with <see cref="VmlCoords.VmlPair"/> and <see cref="LineBox"/>.</remarks>
    public static (double X, double Y, double Width, double Height)? VmlLineBox(OpenXmlElement line) =>
        LineBox(VmlCoords.VmlPair(DrawingXml.Attr(line, "from")), VmlCoords.VmlPair(DrawingXml.Attr(line, "to")));

    /// <summary>Same as <see cref="VmlLineBox"/> but using resolved unit-suffixed lengths (points-based) for endpoints.</summary>
    /// <param name="line">A VML element with <c>from</c> and <c>to</c> attributes.</param>
    /// <returns>The bounding box, or <c>null</c> if unparsable.</returns>
    /// <remarks>Alternative entry point used when coordinate attributes carry explicit unit suffixes (px, pt, etc.) rather than raw numbers. Collaborates with <see cref="VmlCoords.VmlPairLengths"/>.</remarks>
    public static (double X, double Y, double Width, double Height)? VmlLineBoxPoints(OpenXmlElement line) =>
        LineBox(VmlCoords.VmlPairLengths(DrawingXml.Attr(line, "from")), VmlCoords.VmlPairLengths(DrawingXml.Attr(line, "to")));

    /// <summary>Computes the axis-aligned bounding box from two parsed endpoint pairs.</summary>
    /// <param name="from">Start endpoint coordinates (X, Y), or <c>null</c> if unparsable.</param>
    /// <param name="to">End endpoint coordinates (X, Y), or <c>null</c> if unparsable.</param>
    /// <returns>The bounding box (X, Y, Width, Height) covering both endpoints, or <c>null</c> if either endpoint is missing.</returns>
    /// <remarks>Core bounding-box calculation: min/max of X and Y coordinates. Used by line geometry resolution in group coordinate translation. Collaborates with <see cref="Math.Min"/> and <see cref="Math.Abs"/>.</remarks>
    private static (double X, double Y, double Width, double Height)? LineBox(
        (double X, double Y)? from,
        (double X, double Y)? to)
    {
        if (from is not { } a || to is not { } b)
            return null;
        // Min/Abs make the box independent of drawing direction, so a line from 10,40 to 30,20
        // gives X 10, Y 20, width 20 and height 20.
        var x = Math.Min(a.X, b.X);
        var y = Math.Min(a.Y, b.Y);
        // A horizontal or vertical line yields a zero width or height here, and that box is still
        // returned rather than treated as missing.
        return (x, y, Math.Abs(b.X - a.X), Math.Abs(b.Y - a.Y));
    }

    /// <summary>Converts VML child coordinates into outer layout space (points from page top-left for this group frame).</summary>
    /// <param name="OriginX">Group <c>coordorigin</c> X (default 0).</param>
    /// <param name="OriginY">Group <c>coordorigin</c> Y (default 0).</param>
    /// <param name="SizeX">Group <c>coordsize</c> X extent (default = <paramref name="WidthPoints"/> when absent).</param>
    /// <param name="SizeY">Group <c>coordsize</c> Y extent (default = <paramref name="HeightPoints"/> when absent).</param>
    /// <param name="WidthPoints">Physical group width in points.</param>
    /// <param name="HeightPoints">Physical group height in points.</param>
    public readonly record struct VmlCoordinateMap(
        double OriginX,
        double OriginY,
        double SizeX,
        double SizeY,
        double WidthPoints,
        double HeightPoints)
    {
        /// <summary>Horizontal point scale: outer width in points per VML inner unit. Falls back to 1.0 if <see cref="SizeX"/> is zero or negative.</summary>
        /// <remarks>Used by <see cref="Map"/> to linearly transform child X coordinates into outer layout space.</remarks>
        public double ScaleX => SizeX > 0 ? WidthPoints / SizeX : 1;

        /// <summary>Vertical point scale: outer height in points per VML inner unit. Falls back to 1.0 if <see cref="SizeY"/> is zero or negative.</summary>
        /// <remarks>Used by <see cref="Map"/> to linearly transform child Y coordinates into outer layout space.</remarks>
        public double ScaleY => SizeY > 0 ? HeightPoints / SizeY : 1;

        /// <summary>Maps a single VML child frame into outer layout space (points from page top-left for this group frame).</summary>
        /// <param name="x">Child X in VML inner units.</param>
        /// <param name="y">Child Y in VML inner units.</param>
        /// <param name="width">Child width in VML inner units.</param>
        /// <param name="height">Child height in VML inner units.</param>
        /// <returns>A <see cref="ChildFrame"/> with coordinates translated to outer points.</returns>
        /// <remarks>Applies affine transformation: offset by origin, then scale. Collaborates with <see cref="ScaleX"/> and <see cref="ScaleY"/>.</remarks>
        public ChildFrame Map(double x, double y, double width, double height)
        {
            var sx = ScaleX;
            var sy = ScaleY;
            // The origin is subtracted before scaling. Example: origin 0,0, size 1000x1000 and a
            // 200x100 pt group give ScaleX 0.2 and ScaleY 0.1, so an inner rect at 500,500 with
            // size 100x100 maps to 100,50 with size 20x10.
            return new ChildFrame((x - OriginX) * sx, (y - OriginY) * sy, width * sx, height * sy);
        }
    }
}
