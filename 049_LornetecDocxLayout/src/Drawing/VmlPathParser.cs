using System.Globalization;
using DocumentFormat.OpenXml;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Drawing;

/// <summary>
/// VML <c>v:shapetype path</c> parser for freeform wps custom geometry fallback.
/// </summary>
internal static class VmlPathParser
{
    /// <summary>
    /// Parse a VML <c>v:shapetype path</c> subset into CLR geometry in VML inner units.
    /// Supports the absolute verbs <c>m</c>, <c>l</c>, <c>c</c>, the relative verbs
    /// <c>t</c>, <c>r</c>, <c>v</c>, plus <c>x</c> and <c>e</c>. Returns <c>null</c> on unparseable input.
    /// </summary>
    public static ShapeCustomPath? ParseVmlPath(OpenXmlElement shape)
    {
        var path = DrawingXml.Attr(shape, "path");
        if (string.IsNullOrWhiteSpace(path))
            return null;
        // The path keeps its own inner space: the origin is subtracted from absolute points, and
        // coordsize, defaulting to 1000x1000, becomes the path extent that the layout scales to
        // the shape box.
        var (oriX, oriY) = VmlCoords.VmlCoordOrigin(DrawingXml.Attr(shape, "coordorigin")) ?? (0, 0);
        var (sizeX, sizeY) = VmlCoords.VmlPair(DrawingXml.Attr(shape, "coordsize")) ?? (1000, 1000);
        // A non-positive extent would make the path unscalable, so the whole path is rejected
        // instead of being clamped as the group map does.
        if (sizeX <= 0 || sizeY <= 0)
            return null;
        var segments = ParseVmlPathSegments(path, oriX, oriY);
        // A path that parses but produces no segments, such as a lone "e", is reported the same
        // way as a path that fails to parse.
        return segments is null || segments.Count == 0
            ? null
            : new ShapeCustomPath(sizeX, sizeY, segments);
    }

    /// <summary>Parses a VML path data string into a list of <see cref="ShapePathSegment"/> objects, grouping (x,y) pairs into points according to verb arity.</summary>
    /// <param name="path">Raw VML <c>path</c> attribute string (tokens + numeric pairs).</param>
    /// <param name="originX">Origin X in VML inner units (subtracted from all absolute X coordinates).</param>
    /// <param name="originY">Origin Y in VML inner units (subtracted from all absolute Y coordinates).</param>
    /// <returns>
    /// An ordered list of <see cref="ShapePathSegment"/> (MoveTo, LineTo, CubicBezierTo, Close),
    /// or <c>null</c> if the path is unparseable, incomplete, or contains unsupported verbs.
    /// </returns>
    /// <remarks>
    /// Core VML path interpreter:
    /// <list type="bullet">
    ///   <item><description>Absolute verbs (<c>m</c>, <c>l</c>, <c>c</c>) use absolute coordinates minus origin.</description></item>
    ///   <item><description>Relative verbs (<c>t</c>, <c>r</c>, <c>v</c>) use deltas from the current pen position.</description></item>
    ///   <item><description>The pen starts at 0,0.</description></item>
    ///   <item><description><c>x</c> (Close) returns the pen to the start of the current contour.</description></item>
    /// </list>
    /// Stops at <c>e</c> per VML end code.
    /// </remarks>
    private static List<ShapePathSegment>? ParseVmlPathSegments(string path, double originX, double originY)
    {
        var cursor = new PathCursor
        {
            Source = path,
            OriginX = originX,
            OriginY = originY,
            Position = 0,
            Length = path.Length,
            PenX = 0,
            PenY = 0,
        };
        var segments = new List<ShapePathSegment>();
        double startX = 0, startY = 0;
        while (cursor.Position < cursor.Length)
        {
            var c = cursor.Source[cursor.Position];
            // Separators between verbs are skipped, but any other non-letter here, such as a stray
            // number after a verb's pairs, invalidates the whole path.
            if (c == ',' || char.IsWhiteSpace(c)) { cursor.Position++; continue; }
            if (!char.IsLetter(c)) return null;
            cursor.Position++;
            switch (c)
            {
                case 'm':
                    if (ReadImplicit(ref cursor) is not { } abs)
                        return null;
                    // The contour start is taken from the pen after the move, so a later x returns
                    // to this point in origin-adjusted space.
                    startX = cursor.PenX; startY = cursor.PenY;
                    segments.Add(new ShapePathSegment(ShapePathVerb.MoveTo, [abs]));
                    break;
                case 't':
                    if (ReadRelative(ref cursor) is not { } rel)
                        return null;
                    startX = cursor.PenX; startY = cursor.PenY;
                    segments.Add(new ShapePathSegment(ShapePathVerb.MoveTo, [rel]));
                    break;
                case 'l':
                    {
                        // The l and c verbs repeat for as long as another number follows, and a
                        // verb with no pairs at all is an error.
                        var any = false;
                        while (HasNumberPair(ref cursor))
                        {
                            if (ReadImplicit(ref cursor) is not { } p)
                                return null;
                            segments.Add(new ShapePathSegment(ShapePathVerb.LineTo, [p]));
                            any = true;
                        }
                        if (!any) return null;
                    }
                    break;
                case 'r':
                    {
                        if (ReadRelative(ref cursor) is not { } r)
                            return null;
                        segments.Add(new ShapePathSegment(ShapePathVerb.LineTo, [r]));
                        // The repeated pairs of r (and v) are probed by skipping only whitespace.
                        // A pair starting right after a comma is not picked up here, so the comma
                        // is read back in the main loop as a separator and the next number there
                        // fails as a non-letter.
                        while (HasNumberPairWithLeadingSpace(ref cursor))
                        {
                            if (ReadRelative(ref cursor) is not { } r2)
                                return null;
                            segments.Add(new ShapePathSegment(ShapePathVerb.LineTo, [r2]));
                        }
                    }
                    break;
                case 'c':
                    {
                        var any = false;
                        while (HasNumberPair(ref cursor))
                        {
                            // Each c segment needs all three points, so a trailing incomplete
                            // group rejects the path. The pen ends on p3 because ReadImplicit
                            // moves it on each read.
                            if (ReadImplicit(ref cursor) is not { } p1 ||
                                ReadImplicit(ref cursor) is not { } p2 ||
                                ReadImplicit(ref cursor) is not { } p3)
                                return null;
                            segments.Add(new ShapePathSegment(ShapePathVerb.CubicBezierTo, [p1, p2, p3]));
                            any = true;
                        }
                        if (!any) return null;
                    }
                    break;
                case 'v':
                    // The v verb must read its first triple unconditionally. Every offset is added
                    // to the pen as it was before the segment, not chained point to point, and
                    // only the end point moves the pen.
                    var first = true;
                    while (first || HasNumberPairWithLeadingSpace(ref cursor))
                    {
                        first = false;
                        if (ReadRawPair(ref cursor) is not { } o1 || ReadRawPair(ref cursor) is not { } o2 ||
                            ReadRawPair(ref cursor) is not { } o3)
                            return null;
                        var c1 = new ShapePathPoint(cursor.PenX + o1.X, cursor.PenY + o1.Y);
                        var c2 = new ShapePathPoint(cursor.PenX + o2.X, cursor.PenY + o2.Y);
                        var end = new ShapePathPoint(cursor.PenX + o3.X, cursor.PenY + o3.Y);
                        segments.Add(new ShapePathSegment(ShapePathVerb.CubicBezierTo, [c1, c2, end]));
                        cursor.PenX = end.X;
                        cursor.PenY = end.Y;
                    }
                    break;
                case 'x':
                    // Close moves the pen back to the contour start, so a following relative verb
                    // measures its deltas from there.
                    cursor.PenX = startX;
                    cursor.PenY = startY;
                    segments.Add(new ShapePathSegment(ShapePathVerb.Close, []));
                    break;
                case 'e':
                    // Anything after e is ignored, including text that would otherwise fail to
                    // parse.
                    return segments;
                default:
                    return null;
            }
        }
        return segments;
    }

    /// <summary>Reads one signed floating-point number from the path token stream, skipping leading separators (commas, whitespace).</summary>
    /// <param name="cursor">Parser state; its position is advanced past the token.</param>
    /// <returns>The parsed number as a double, or <c>null</c> if no valid number found at the position (e.g., hit end of string).</returns>
    /// <remarks>Core low-level tokenizer helper for absolute coordinates. Handles VML number format (optional sign, digits, optional decimal). Collaborates with double.TryParse and MemoryExtensions.AsSpan.</remarks>
    private static double? ReadNumber(ref PathCursor cursor)
    {
        var source = cursor.Source;
        while (cursor.Position < cursor.Length && (source[cursor.Position] == ',' || char.IsWhiteSpace(source[cursor.Position]))) cursor.Position++;
        var start = cursor.Position;
        // A sign may start the number, and digits and dots are collected loosely. A run such as
        // "1.2.3" fails TryParse and yields null, but the position has already moved past it.
        if (cursor.Position < cursor.Length && (source[cursor.Position] is '-' or '+'))
            cursor.Position++;
        while (cursor.Position < cursor.Length && (char.IsDigit(source[cursor.Position]) || source[cursor.Position] == '.'))
            cursor.Position++;
        return start < cursor.Position && double.TryParse(
            source.AsSpan(start, cursor.Position - start),
            NumberStyles.Float,
            CultureInfo.InvariantCulture,
            out var value)
            ? value
            : null;
    }

    /// <summary>Reads an absolute (x,y) coordinate pair and immediately translates it into local path space by subtracting the cursor's origin.</summary>
    /// <param name="cursor">Parser state; its position is advanced past the pair.</param>
    /// <returns>A <see cref="ShapePathPoint"/> in local VML path space, or <c>null</c> if either number is missing.</returns>
    /// <remarks>Used for the absolute VML verbs (<c>m</c>, <c>l</c>, <c>c</c>). Updates the pen position as a side effect.</remarks>
    private static ShapePathPoint? ReadImplicit(ref PathCursor cursor)
    {
        // Both numbers must be present; the pen moves only when the full pair parses.
        if (ReadNumber(ref cursor) is not { } x || ReadNumber(ref cursor) is not { } y) return null;
        cursor.PenX = x - cursor.OriginX;
        cursor.PenY = y - cursor.OriginY;
        return new ShapePathPoint(cursor.PenX, cursor.PenY);
    }

    /// <summary>Reads optional whitespace followed by one floating-point number and an optional trailing comma, treating the number as a relative delta.</summary>
    /// <param name="sawAny">Whether a number or a comma was consumed.</param>
    /// <param name="cursor">Parser state; its position is advanced past what was consumed.</param>
    /// <returns>The parsed value, or 0 when no number was present.</returns>
    private static double ReadRelativeNumber(out bool sawAny, ref PathCursor cursor)
    {
        var source = cursor.Source;
        while (cursor.Position < cursor.Length && char.IsWhiteSpace(source[cursor.Position])) cursor.Position++;
        var start = cursor.Position;
        var end = cursor.Position;
        if (end < cursor.Length && (source[end] is '-' or '+'))
            end++;
        while (end < cursor.Length && (char.IsDigit(source[end]) || source[end] == '.'))
            end++;
        var value = 0d;
        // A missing number counts as 0 and the position does not move, which lets an empty field
        // in a pair such as ",5" read as 0,5.
        var ok = end > start && double.TryParse(
            source.AsSpan(start, end - start),
            NumberStyles.Float,
            CultureInfo.InvariantCulture,
            out value);
        if (ok)
            cursor.Position = end;
        while (cursor.Position < cursor.Length && char.IsWhiteSpace(source[cursor.Position])) cursor.Position++;
        // At most one trailing comma is consumed, so it belongs to this value and an empty field
        // is recognised by the comma alone.
        var saw = cursor.Position < cursor.Length && source[cursor.Position] == ',';
        if (saw)
            cursor.Position++;
        // Either a value or a comma counts as present, so a bare ",," pair is read as 0,0 rather
        // than rejected.
        sawAny = ok | saw;
        return value;
    }

    /// <summary>Reads a pair of relative values (delta X, delta Y) from the path tokenizer.</summary>
    private static (double X, double Y)? ReadRawPair(ref PathCursor cursor)
    {
        var dx = ReadRelativeNumber(out var sawA, ref cursor);
        var dy = ReadRelativeNumber(out var sawB, ref cursor);
        // The pair is missing only when neither half consumed a number or a comma.
        return sawA || sawB ? (dx, dy) : null;
    }

    /// <summary>Reads a relative (delta X, delta Y) pair from the path tokenizer and returns the resolved absolute point in local path space.</summary>
    /// <param name="cursor">Parser state; its position is advanced and its pen moved by the delta on success.</param>
    /// <returns>The resolved absolute point, or <c>null</c> if the pair is missing.</returns>
    /// <remarks>Used for relative VML verbs (<c>t</c>, <c>r</c>). Always adds onto the current pen.</remarks>
    private static ShapePathPoint? ReadRelative(ref PathCursor cursor)
    {
        var raw = ReadRawPair(ref cursor);
        if (raw is not { } d) return null;
        // The pen moves only on success; a missing pair leaves it unchanged and the caller then
        // aborts the parse.
        cursor.PenX += d.X;
        cursor.PenY += d.Y;
        return new ShapePathPoint(cursor.PenX, cursor.PenY);
    }

    /// <summary>Probes whether at least one X component remains after skipping commas/whitespace (lookahead only, no cursor advance).</summary>
    /// <returns><c>true</c> if a number digit or sign appears after optional separators; otherwise <c>false</c>.</returns>
    private static bool HasNumberPair(ref PathCursor cursor)
    {
        var j = cursor.Position;
        while (j < cursor.Length && (cursor.Source[j] == ',' || char.IsWhiteSpace(cursor.Source[j]))) j++;
        // Only lookahead is done here, with no advance. A leading dot counts as a number start, so
        // ".5" begins a further pair.
        return j < cursor.Length && (
            char.IsDigit(cursor.Source[j]) ||
            cursor.Source[j] is '-' or '+' or '.');
    }

    /// <summary>Like <see cref="HasNumberPair"/> but only skips whitespace (commas are not consumed as part of the probe).</summary>
    /// <remarks>Used for the repeated pairs of the <c>r</c> and <c>v</c> verbs.</remarks>
    private static bool HasNumberPairWithLeadingSpace(ref PathCursor cursor)
    {
        var j = cursor.Position;
        while (j < cursor.Length && char.IsWhiteSpace(cursor.Source[j])) j++;
        return j < cursor.Length && (
            char.IsDigit(cursor.Source[j]) ||
            cursor.Source[j] is '-' or '+' or '.');
    }

    /// <summary>
    /// Auto layout lets the runtime order the fields; the struct is passed by ref and never
    /// marshalled.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
    private struct PathCursor
    {
        public int Position;
        public int Length;
        public string Source;
        public double PenX;
        public double OriginX;
        public double PenY;
        public double OriginY;
    }
}
