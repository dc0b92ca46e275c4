/*
 * Decodes the byte payloads of GDI+ objects (paths, brushes, pens, custom caps, regions, fonts and
 * string formats) into SkiaSharp geometry and the Plus* model types used during playback. Each
 * reader works on a span for one object body and keeps a running offset. Optional fields are read
 * in the order their flag bits dictate, so the offset only lines up if every earlier field was
 * consumed. Nested payloads are handed to the same readers on a sliced span: paths inside brushes,
 * caps and regions, and brushes inside pens. Failures return null or false, usually with a short
 * error code in an out parameter.
 */
using System.Buffers;
using System.Runtime.InteropServices;
using Lornetec.Metafile.Parsing;
using SkiaSharp;

namespace Lornetec.Metafile.Playback;

/// <summary>
/// Replay-time decoding for GDI+ object payloads. Every reader validates
/// the declared size before indexing, caps recursion and element counts,
/// and returns null (never throws) on malformed input.
/// </summary>
internal static class EmfPlusObjectReader
{
    // Path/region data flag bits.
    public const ushort RelativeFlag = 0x0800;   // points are deltas
    public const ushort CompressedFlag = 0x4000; // points are int16 pairs
    public const ushort PathRleFlag = 0x1000;    // path types are RLE
    public const ushort WindingFlag = 0x2000;    // nonzero fill

    /// <summary>
    /// Upper bound on element counts read directly from a payload: surround colors, preset and
    /// blend entries, float arrays and tab stops. It keeps a forged count from allocating a huge
    /// array.
    /// </summary>
    public const int MaxSmallArray = 4096;
    /// <summary>
    /// Deepest nesting of region combine nodes that ReadRegionNode accepts before it reports
    /// "region-complexity".
    /// </summary>
    public const int MaxRegionDepth = 64;

    // --- Points, rects, matrices -----------------------------------------

    /// <summary>
    /// Reads <paramref name="dest"/>.Length points starting at <paramref name="at"/>.
    /// Relative encodings are signed varints (1 or 2 bytes each); compressed
    /// absolute encodings are signed 16-bit pairs; otherwise floats.
    /// </summary>
    public static bool TryReadPoints(ReadOnlySpan<byte> d, int at, bool compressed,
        bool relative, Span<SKPoint> dest, out int end)
    {
        // Starting end at the input offset means a zero-length dest reports no bytes consumed and
        // returns true.
        end = at;
        // The fixed-width and relative reads can differ in size, so both are
        // checked against the bytes that actually remain.
        if (relative)
        {
            // Deltas accumulate from the origin, so the first delta is itself an absolute position
            // and each later point is the running sum.
            var x = 0f;
            var y = 0f;
            for (var i = 0; i < dest.Length; i++)
            {
                // Each point takes two varints, x then y, so it spans 2 to 4 bytes. A truncated
                // pair fails the whole read rather than leaving a partly filled dest.
                if (!TryVarint(d, ref end, out var dx) || !TryVarint(d, ref end, out var dy))
                {
                    return false;
                }
                x += dx;
                y += dy;
                dest[i] = new SKPoint(x, y);
            }
            return true;
        }

        // Compressed points are two 16-bit integers (4 bytes), and float points are two 32-bit
        // floats (8 bytes).
        var width = compressed ? 4 : 8;
        // The total size is computed as a long so a large point count times the width cannot
        // overflow int before the bounds test.
        if (!Le.InRange(at, (long)dest.Length * width, d.Length))
        {
            return false;
        }
        for (var i = 0; i < dest.Length; i++)
        {
            var o = at + i * width;
            dest[i] = compressed
                ? new SKPoint(Le.I16(d, o), Le.I16(d, o + 2))
                : new SKPoint(Le.F32(d, o), Le.F32(d, o + 4));
        }
        end = at + dest.Length * width;
        return true;
    }

    /// <summary>
    /// Decodes one signed varint. If the first byte's top bit is clear, it is a 7-bit value with
    /// bit 6 as the sign. Otherwise it combines with the next byte into a 15-bit value with bit 14
    /// as the sign. The offset advances by the bytes used only on success.
    /// </summary>
    private static bool TryVarint(ReadOnlySpan<byte> a, ref int b, out int c)
    {
        c = 0;
        if (b >= a.Length)
        {
            return false;
        }

        var first = a[b];
        if ((first & 0x80) == 0)
        {
            // One-byte form: 0x05 gives 5, while 0x7F has bit 6 set and gives 0x7F - 0x80 = -1, so
            // the range is -64..63.
            c = (first & 0x40) == 0 ? first : first - 0x80;
            b++;
            return true;
        }
        if (b + 1 >= a.Length)
        {
            return false;
        }

        // Two-byte form: 0x81 0x00 gives (0x01 << 8) | 0x00 = 256. Bytes 0xFF 0xFF give 0x7FFF -
        // 0x8000 = -1, so the range is -16384..16383.
        var v = ((first & 0x7F) << 8) | a[b + 1];
        c = (v & 0x4000) == 0 ? v : v - 0x8000;
        b += 2;
        return true;
    }

    public static bool TryReadRect(ReadOnlySpan<byte> d, int at, bool compressed, out SKRect rect)
    {
        rect = default;
        // A rect is stored as x, y, width, height: four int16 values (8 bytes) when compressed, or
        // four floats (16 bytes) otherwise.
        if (!Le.InRange(at, compressed ? 8 : 16, d.Length))
        {
            return false;
        }

        float x, y, w, h;
        if (compressed)
        {
            var cx = Le.I16(d, at);
            var cy = Le.I16(d, at + 2);
            var cw = Le.I16(d, at + 4);
            var ch = Le.I16(d, at + 6);
            x = cx; y = cy; w = cw; h = ch;
        }
        else
        {
            x = Le.F32(d, at);
            y = Le.F32(d, at + 4);
            w = Le.F32(d, at + 8);
            h = Le.F32(d, at + 12);
        }

        // Width and height become right and bottom edges, e.g. x=10, w=5 gives Left 10 and Right
        // 15.
        rect = new SKRect(x, y, x + w, y + h);
        // All four edges are tested, not just the inputs, because x + w can overflow to infinity
        // even when both inputs are finite.
        return float.IsFinite(rect.Left) && float.IsFinite(rect.Top)
            && float.IsFinite(rect.Right) && float.IsFinite(rect.Bottom);
    }

    public static bool TryReadMatrix(ReadOnlySpan<byte> d, int at, out SKMatrix m)
    {
        // Identity is what the caller sees in the out parameter when there are fewer than 24
        // bytes.
        m = SKMatrix.Identity;
        // The six stored floats are at offsets 0,4,8,12,16,20. They map to ScaleX, SkewY, SkewX,
        // ScaleY, TransX and TransY respectively, with the perspective row fixed at 0,0,1.
        if (!Le.InRange(at, 24, d.Length))
        {
            return false;
        }

        // Row-major [m11 m12 m21 m22 dx dy].
        m = new SKMatrix(Le.F32(d, at), Le.F32(d, at + 8), Le.F32(d, at + 16),
            Le.F32(d, at + 4), Le.F32(d, at + 12), Le.F32(d, at + 20), 0, 0, 1);
        // A matrix with NaN or infinity is still assigned to m but reported as a failure, so
        // callers treat it as invalid.
        return IsFinite(in m);
    }

    /// <summary>
    /// Only the six affine members are checked, because the perspective members come from constants
    /// at every construction site here.
    /// </summary>
    public static bool IsFinite(in SKMatrix m) =>
        float.IsFinite(m.ScaleX) && float.IsFinite(m.SkewX) && float.IsFinite(m.TransX)
        && float.IsFinite(m.SkewY) && float.IsFinite(m.ScaleY) && float.IsFinite(m.TransY);

    /// <summary>
    /// SKColor built from a uint uses the 0xAARRGGBB packing, which matches the stored ARGB colors.
    /// </summary>
    private static SKColor ToColor(uint argb) => new SKColor(argb);

    // --- Path -------------------------------------------------------------

    /// <summary>
    /// Parses a GDI+ path object body. Returns null and sets
    /// <paramref name="error"/> when the path is structurally unsound.
    /// </summary>
    public static SKPath? ReadPath(ReadOnlySpan<byte> o, MetafileLimits limits, out string? error)
    {
        error = null;
        // The fixed header is 12 bytes, with the point count at offset 4 and the flags at offset
        // 8. Points start at offset 12.
        if (o.Length < 12)
        {
            error = "path-short";
            return null;
        }

        var pointCount = Le.U32(o, 4);
        var flags = Le.U32(o, 8);
        // Checking the unsigned count against the limit before the int cast keeps a value above
        // int.MaxValue from turning negative.
        if (pointCount > (uint)limits.MaxPolyPoints)
        {
            error = "path-count";
            return null;
        }

        var count = (int)pointCount;
        // Pooled arrays may be longer than requested, so every use below slices them to exactly
        // count entries.
        var points = ArrayPool<SKPoint>.Shared.Rent(Math.Max(count, 1));
        var types = ArrayPool<byte>.Shared.Rent(Math.Max(count, 1));
        try
        {
            var relative = (flags & RelativeFlag) != 0;
            // When both the relative and compressed bits are set, relative decoding wins and
            // compression is turned off.
            if (!TryReadPoints(o, 12, (flags & CompressedFlag) != 0 && !relative, relative,
                    points.AsSpan(0, count), out var at))
            {
                error = "path-points";
                return null;
            }

            // Run-length types come as byte pairs: a run length in the low six bits of the first
            // byte, and the type in the second. For example, 0x05 0x01 fills five entries with
            // type 1.
            if ((flags & PathRleFlag) != 0)
            {
                var filled = 0;
                while (filled < count)
                {
                    // A run of zero still consumes two bytes, so the loop always moves toward the
                    // end of the span and ends in "path-types" if the runs never cover count.
                    if (at + 1 >= o.Length)
                    {
                        error = "path-types";
                        return null;
                    }
                    var run = o[at] & 0x3F; // the type rides alongside
                    var type = o[at + 1];
                    at += 2;
                    // A run that overshoots count is cut off at count, so extra repeats in the
                    // last pair are ignored.
                    for (var i = 0; i < run && filled < count; i++)
                    {
                        types[filled++] = type;
                    }
                }
            }
            else
            {
                // Uncompressed types are one byte per point, immediately after the points.
                if (!Le.InRange(at, count, o.Length))
                {
                    error = "path-types";
                    return null;
                }
                o.Slice(at, count).CopyTo(types);
            }

            // BuildPath finishes with the rented arrays before the finally block returns them to
            // the pool, so the path holds no reference to them.
            var path = BuildPath(points.AsSpan(0, count), types.AsSpan(0, count));
            // Winding when flagged; alternate otherwise.
            path.FillType = (flags & WindingFlag) != 0 ? SKPathFillType.Winding : SKPathFillType.EvenOdd;
            return path;
        }
        finally
        {
            // The arrays go back to the pool on every exit, including the early null returns.
            ArrayPool<SKPoint>.Shared.Return(points);
            ArrayPool<byte>.Shared.Return(types);
        }
    }

    /// <summary>
    /// Builds a path from decoded points and type bytes:
    /// type&amp;7 0 start, 1 line, 3 bezier (3 points), bit 7 close.
    /// </summary>
    public static SKPath BuildPath(ReadOnlySpan<SKPoint> points, ReadOnlySpan<byte> types)
    {
        using var builder = new SKPathBuilder();
        // Tracks whether a figure has been started. A line or bezier type with no open figure
        // begins one with MoveTo instead, and a close bit only acts on an open figure.
        var open = false;
        for (var i = 0; i < points.Length; i++)
        {
            var t = types[i];
            var p = points[i];
            // A non-finite point is skipped entirely, including its close bit. It is not replaced.
            if (!IsFinite(p))
            {
                continue;
            }

            switch (t & 0x07)
            {
                case 0: // start
                    builder.MoveTo(p);
                    open = true;
                    break;
                case 3: // bezier needs two following finite points
                    // Types [0,3,3,3] trace as: MoveTo(p0), then at i=1 CubicTo(p1,p2,p3), with i
                    // ending at 3.
                    if (i + 2 < points.Length && open)
                    {
                        var p2 = points[i + 1];
                        var p3 = points[i + 2];
                        if (IsFinite(p2) && IsFinite(p3))
                        {
                            builder.CubicTo(p, p2, p3);
                        }
                        // The two control points are consumed even if one is non-finite and no
                        // curve is drawn. Reloading t makes the close bit come from the third
                        // point's type.
                        i += 2;
                        t = types[i];
                    }
                    else if (!open)
                    {
                        builder.MoveTo(p);
                        open = true;
                    }
                    else
                    {
                        builder.LineTo(p);
                    }
                    break;
                default: // line
                    if (!open)
                    {
                        builder.MoveTo(p);
                        open = true;
                    }
                    else
                    {
                        builder.LineTo(p);
                    }
                    break;
            }

            // Bit 7 closes the figure after the point has been added, so the next line or bezier
            // starts a new figure with MoveTo.
            if ((t & 0x80) != 0 && open)
            {
                builder.Close();
                open = false;
            }
        }
        // Detach hands the finished path to the caller, who owns and must dispose it. The builder
        // itself is disposed by the using declaration.
        return builder.Detach();
    }

    private static bool IsFinite(SKPoint p) => float.IsFinite(p.X) && float.IsFinite(p.Y);

    // --- Brush ------------------------------------------------------------

    public static PlusBrush? ReadBrush(ReadOnlySpan<byte> o, MetafileLimits limits, out string? error)
    {
        error = null;
        // Every brush needs at least a 12-byte header. Offset 4 holds the brush type that selects
        // the layout of the rest.
        if (o.Length < 12)
        {
            error = "brush-short";
            return null;
        }

        var type = Le.U32(o, 4);
        switch (type)
        {
            case 0: // solid
                return PlusBrush.SolidColor(ToColor(Le.U32(o, 8)));

            case 1: // hatch
                if (o.Length < 20)
                {
                    error = "brush-short";
                    return null;
                }
                // The hatch payload is style at 8, foreground at 12 and background at 16, with the
                // style capped at 1000.
                return new PlusBrush
                {
                    Kind = PlusBrushKind.Hatch,
                    HatchStyle = (int)Math.Min(Le.U32(o, 8), 1000u),
                    Color = ToColor(Le.U32(o, 12)),
                    Back = ToColor(Le.U32(o, 16)),
                };

            case 2: // texture
                return ReadTextureBrush(o, out error);

            case 3: // path gradient
                return ReadPathBrush(o, limits, out error);

            case 4: // linear gradient
                return ReadLinearBrush(o, out error);

            default:
                error = "brush-type-" + type;
                return null;
        }
    }

    private static PlusBrush? ReadTextureBrush(ReadOnlySpan<byte> o, out string? error)
    {
        error = null;
        if (o.Length < 16)
        {
            error = "brush-short";
            return null;
        }
        // Texture layout: flags at 8, wrap mode at 12, an optional 24-byte matrix at 16 when bit
        // 0x02 is set, then image data.
        var flags = Le.U32(o, 8);
        var at = 16;
        SKMatrix? transform = null;
        if ((flags & 0x02) != 0)
        {
            if (!TryReadMatrix(o, at, out var m))
            {
                error = "brush-transform";
                return null;
            }
            transform = m;
            at += 24;
        }

        // At least 8 image bytes must follow. Everything from at to the end of the span is copied
        // into TextureImage as an opaque blob.
        if (o.Length - at < 8)
        {
            error = "brush-texture-image";
            return null;
        }
        return new PlusBrush
        {
            Kind = PlusBrushKind.Texture,
            WrapMode = Le.I32(o, 12),
            Transform = transform,
            TextureImage = o.Slice(at).ToArray(),
        };
    }

    private static PlusBrush? ReadLinearBrush(ReadOnlySpan<byte> o, out string? error)
    {
        error = null;
        // Linear layout: flags 8, wrap 12, rect 16..31, start color 32, end color 36. The optional
        // matrix and blend data begin at 48, and bytes 40..47 are not read.
        if (o.Length < 48 || !TryReadRect(o, 16, false, out var rect))
        {
            error = "brush-short";
            return null;
        }

        var flags = Le.U32(o, 8);
        var wrap = Le.I32(o, 12);
        var start = ToColor(Le.U32(o, 32));
        var end = ToColor(Le.U32(o, 36));
        var at = 48;

        SKMatrix? transform = null;
        if ((flags & 0x02) != 0)
        {
            if (!TryReadMatrix(o, at, out var m))
            {
                error = "brush-transform";
                return null;
            }
            transform = m;
            at += 24;
        }

        // Without a preset or blend block, the gradient has just the two endpoint colors at
        // positions 0 and 1.
        var colors = new[] { start, end };
        var positions = new[] { 0f, 1f };
        // The preset bit is checked first, so when both 0x04 and 0x08 are set, only the preset
        // block is read.
        if ((flags & 0x04) != 0)
        {
            // Multiple colors with explicit blend positions.
            if (!ReadPreset(o, ref at, out colors, out positions))
            {
                error = "brush-preset";
                return null;
            }
        }
        else if ((flags & 0x08) != 0)
        {
            // Blend factors interpolated between the two endpoints.
            if (!ReadBlend(o, ref at, start, end, out colors, out positions))
            {
                error = "brush-blend";
                return null;
            }
        }

        return new PlusBrush
        {
            Kind = PlusBrushKind.LinearGradient,
            WrapMode = wrap,
            Rect = rect,
            Transform = transform,
            Colors = colors,
            Positions = positions,
            GammaCorrected = (flags & 0x80) != 0,
        };
    }

    private static PlusBrush? ReadPathBrush(ReadOnlySpan<byte> o, MetafileLimits limits, out string? error)
    {
        error = null;
        // Path-gradient layout: flags 8, wrap 12, center color 16, center point 20..27, surround
        // count 28, then surround colors from 32.
        if (o.Length < 32)
        {
            error = "brush-short";
            return null;
        }

        var flags = Le.U32(o, 8);
        var wrap = Le.I32(o, 12);
        var center = ToColor(Le.U32(o, 16));
        var focus = new SKPoint(Le.F32(o, 20), Le.F32(o, 24));
        var surroundCount = Le.U32(o, 28);
        // A count over MaxSmallArray is rejected before the size test, and the size test uses a
        // long so count * 4 cannot overflow.
        if (surroundCount > MaxSmallArray || !Le.InRange(32, surroundCount * 4L, o.Length))
        {
            error = "brush-surround";
            return null;
        }

        var surround = new SKColor[surroundCount];
        for (var i = 0; i < surround.Length; i++)
        {
            surround[i] = ToColor(Le.U32(o, 32 + i * 4));
        }

        // The boundary starts right after the surround colors, e.g. three colors put it at 32 + 12
        // = 44.
        var at = 32 + surround.Length * 4;
        if (!Le.InRange(at, 4, o.Length))
        {
            error = "brush-boundary";
            return null;
        }

        SKPath? boundary;
        // Bit 0x01 selects a size-prefixed nested path. Otherwise a point count and that many
        // float points follow.
        if ((flags & 0x01) != 0) // boundary as a path
        {
            var pathSize = Le.U32(o, at);
            if (!Le.InRange(at + 4, pathSize, o.Length))
            {
                error = "brush-boundary";
                return null;
            }
            // A failing nested path leaves ReadPath's error code in error. at still moves past the
            // declared size.
            boundary = ReadPath(o.Slice(at + 4, (int)pathSize), limits, out error);
            at += 4 + (int)pathSize;
        }
        else // boundary as executed points
        {
            var pointCount = Le.U32(o, at);
            if (pointCount > limits.MaxPolyPoints || !Le.InRange(at + 4, pointCount * 8L, o.Length))
            {
                error = "brush-boundary";
                return null;
            }
            var points = new SKPoint[pointCount];
            // The result is ignored because the range was already checked above. The call also
            // moves at past the points.
            TryReadPoints(o, at + 4, false, false, points, out at);
            using var b = new SKPathBuilder();
            // The closed polygon is filled by its points in order. A zero-point boundary yields an
            // empty path, not a failure.
            b.AddPoly(points, true);
            boundary = b.Detach();
        }
        // Only the nested-path branch can produce null here. The error set by ReadPath is what the
        // caller sees.
        if (boundary == null)
        {
            return null;
        }

        SKMatrix? transform = null;
        if ((flags & 0x02) != 0)
        {
            if (!TryReadMatrix(o, at, out var m))
            {
                boundary.Dispose();
                error = "brush-transform";
                return null;
            }
            transform = m;
            at += 24;
        }

        // Without surround colors the edge takes the center color.
        var edge = surround.Length > 0 ? surround[0] : center;
        // Position 0 is the boundary edge and position 1 is the center, so blend factors run from
        // edge to center.
        var colors = new[] { edge, center };
        var positions = new[] { 0f, 1f };
        var ok = true;
        if ((flags & 0x04) != 0)
        {
            ok = ReadPreset(o, ref at, out colors, out positions);
        }
        else if ((flags & 0x08) != 0)
        {
            ok = ReadBlend(o, ref at, edge, center, out colors, out positions);
        }

        SKPoint? focusPoint = null;
        // Focus scales are optional: if the 12 bytes are not there, Focus stays null and the brush
        // is still returned.
        if (ok && (flags & 0x40) != 0 && Le.InRange(at, 12, o.Length))
        {
            // Focus scales: a count followed by two floats.
            focusPoint = new SKPoint(Le.F32(o, at + 4), Le.F32(o, at + 8));
        }

        // The boundary path is owned here until it is placed in the brush, so each failure after
        // it was built disposes it.
        if (!ok)
        {
            boundary.Dispose();
            error = "brush-blend";
            return null;
        }

        return new PlusBrush
        {
            Kind = PlusBrushKind.PathGradient,
            WrapMode = wrap,
            Transform = transform,
            Center = focus,
            CenterColor = center,
            Surround = surround,
            Boundary = boundary,
            Colors = colors,
            Positions = positions,
            Focus = focusPoint,
            GammaCorrected = (flags & 0x80) != 0,
        };
    }

    /// <summary>Reads a positions+colors block.</summary>
    private static bool ReadPreset(ReadOnlySpan<byte> o, ref int at,
        out SKColor[] colors, out float[] positions)
    {
        // Preset layout: a count, then count positions, then count ARGB colors. For example, count
        // 2 occupies 4 + 8 + 8 = 20 bytes.
        colors = Array.Empty<SKColor>();
        positions = Array.Empty<float>();
        if (!Le.InRange(at, 4, o.Length))
        {
            return false;
        }

        var count = Le.U32(o, at);
        // A zero count is rejected, so a successful preset always has at least one stop.
        if (count > MaxSmallArray || count == 0)
        {
            return false;
        }
        if (!Le.InRange(at + 4, count * 8L, o.Length))
        {
            return false;
        }

        positions = new float[count];
        colors = new SKColor[count];
        for (var i = 0; i < (int)count; i++)
        {
            positions[i] = Le.F32(o, at + 4 + i * 4);
            colors[i] = ToColor(Le.U32(o, at + 4 + (int)count * 4 + i * 4));
        }
        // at moves past the whole block only on success. A failed read leaves it unchanged, but
        // the callers then abandon the brush.
        at += 4 + (int)count * 8;
        return ClampPositions(positions);
    }

    /// <summary>Reads blend factors and interpolates colors between endpoints.</summary>
    private static bool ReadBlend(ReadOnlySpan<byte> o, ref int at,
        SKColor start, SKColor end, out SKColor[] colors, out float[] positions)
    {
        colors = Array.Empty<SKColor>();
        positions = Array.Empty<float>();
        if (!Le.InRange(at, 4, o.Length))
        {
            return false;
        }

        // Same layout as a preset, but the second array holds blend factors that pick colors
        // between start and end.
        var count = Le.U32(o, at);
        if (count > MaxSmallArray || count == 0 || !Le.InRange(at + 4, count * 8L, o.Length))
        {
            return false;
        }

        positions = new float[count];
        colors = new SKColor[count];
        for (var i = 0; i < (int)count; i++)
        {
            positions[i] = Le.F32(o, at + 4 + i * 4);
            var factor = Le.F32(o, at + 4 + (int)count * 4 + i * 4);
            // A factor of 0.25 between black and white gives roughly 25% of the way to white. NaN
            // or infinity falls back to 0, which is the start color.
            colors[i] = Lerp(start, end, float.IsFinite(factor) ? Math.Clamp(factor, 0f, 1f) : 0f);
        }
        at += 4 + (int)count * 8;
        return ClampPositions(positions);
    }

    /// <summary>
    /// Makes positions non-decreasing and clamps them to 0..1, e.g. [0.2, 0.1, 1.5] becomes [0.2,
    /// 0.2, 1.0]. A non-finite entry fails the whole block.
    /// </summary>
    private static bool ClampPositions(float[] positions)
    {
        var previous = 0f;
        for (var i = 0; i < positions.Length; i++)
        {
            if (!float.IsFinite(positions[i]))
            {
                return false;
            }
            positions[i] = Math.Clamp(Math.Max(positions[i], previous), 0f, 1f);
            previous = positions[i];
        }
        return true;
    }

    /// <summary>
    /// Channels are interpolated separately and rounded with the default to-even midpoint rule. For
    /// red 0 to 255 at t=0.5, 127.5 rounds to 128. t is expected in 0..1 so the byte casts stay in
    /// range.
    /// </summary>
    public static SKColor Lerp(SKColor a, SKColor b, float t) => new(
        (byte)Math.Round(a.Red + (b.Red - a.Red) * t),
        (byte)Math.Round(a.Green + (b.Green - a.Green) * t),
        (byte)Math.Round(a.Blue + (b.Blue - a.Blue) * t),
        (byte)Math.Round(a.Alpha + (b.Alpha - a.Alpha) * t));

    // --- Pen --------------------------------------------------------------

    public static PlusPen? ReadPen(ReadOnlySpan<byte> o, MetafileLimits limits, out string? error)
    {
        error = null;
        // Pen header: flags 8, unit 12, width 16. Optional fields begin at 20 in the order of
        // their flag bits, and the brush comes last.
        if (o.Length < 20)
        {
            error = "pen-short";
            return null;
        }

        var flags = Le.U32(o, 8);
        var width = Le.F32(o, 16);
        var unit = Le.I32(o, 12);
        var at = 20;

        SKMatrix? transform = null;
        // For pens the transform flag is 0x01, while brushes use 0x02 for the same matrix.
        if ((flags & 0x01) != 0)
        {
            if (!TryReadMatrix(o, at, out var m))
            {
                error = "pen-transform";
                return null;
            }
            transform = m;
            at += 24;
        }

        var startCap = PlusLineCap.Flat;
        var endCap = PlusLineCap.Flat;
        var join = 0;
        var style = 0;
        var dashCap = 0;
        var miter = 10f;
        var dashOffset = 0f;
        float[]? dash = null;
        var alignment = 0;
        var compound = false;
        PlusCustomCap? customStart = null;
        PlusCustomCap? customEnd = null;

        // Each optional scalar is 4 bytes. Because the fields are packed in bit order, every
        // present field must be consumed or the brush offset would be wrong.
        if ((flags & 0x02) != 0)
        {
            if (!Le.InRange(at, 4, o.Length)) { error = "pen-short"; return null; }
            // Only the low byte of the stored int becomes the cap value.
            startCap = (PlusLineCap)(byte)Le.I32(o, at);
            at += 4;
        }
        if ((flags & 0x04) != 0)
        {
            if (!Le.InRange(at, 4, o.Length)) { error = "pen-short"; return null; }
            endCap = (PlusLineCap)(byte)Le.I32(o, at);
            at += 4;
        }
        if ((flags & 0x08) != 0)
        {
            if (!Le.InRange(at, 4, o.Length)) { error = "pen-short"; return null; }
            join = Le.I32(o, at);
            at += 4;
        }
        if ((flags & 0x10) != 0)
        {
            if (!Le.InRange(at, 4, o.Length)) { error = "pen-short"; return null; }
            miter = Le.F32(o, at);
            at += 4;
        }
        if ((flags & 0x20) != 0)
        {
            if (!Le.InRange(at, 4, o.Length)) { error = "pen-short"; return null; }
            style = Le.I32(o, at);
            at += 4;
        }
        if ((flags & 0x40) != 0)
        {
            if (!Le.InRange(at, 4, o.Length)) { error = "pen-short"; return null; }
            dashCap = Le.I32(o, at);
            at += 4;
        }
        if ((flags & 0x80) != 0)
        {
            if (!Le.InRange(at, 4, o.Length)) { error = "pen-short"; return null; }
            dashOffset = Le.F32(o, at);
            at += 4;
        }
        // A dash array of count 0 is accepted and leaves an empty pattern, not null.
        if ((flags & 0x100) != 0 && !ReadFloatArray(o, ref at, out dash))
        {
            error = "pen-dashes";
            return null;
        }
        if ((flags & 0x200) != 0)
        {
            if (!Le.InRange(at, 4, o.Length)) { error = "pen-short"; return null; }
            alignment = Le.I32(o, at);
            at += 4;
        }
        if ((flags & 0x400) != 0)
        {
            // Compound line widths are read only to advance past them. Only the fact that they
            // were present is kept.
            if (!ReadFloatArray(o, ref at, out _))
            {
                error = "pen-compound";
                return null;
            }
            compound = true;
        }
        // Start and end caps are read in that order, each as a size-prefixed record.
        if ((flags & 0x800) != 0 && !ReadCustomCapRecord(o, ref at, limits, out customStart))
        {
            error = "pen-custom-cap";
            return null;
        }
        if ((flags & 0x1000) != 0 && !ReadCustomCapRecord(o, ref at, limits, out customEnd))
        {
            error = "pen-custom-cap";
            return null;
        }

        // The brush takes whatever remains after the optional fields. Its failure code passes
        // through to the caller unchanged.
        var brush = ReadBrush(o.Slice(at), limits, out error);
        if (brush == null)
        {
            return null;
        }

        // Negative widths become their absolute value and a non-finite width becomes 0. The miter
        // limit is clamped to 1..1000, falling back to 10.
        return new PlusPen
        {
            Width = float.IsFinite(width) ? Math.Abs(width) : 0f,
            Unit = unit,
            Transform = transform,
            StartCap = startCap,
            EndCap = endCap,
            Join = join,
            MiterLimit = float.IsFinite(miter) ? Math.Clamp(miter, 1f, 1000f) : 10f,
            LineStyle = style,
            DashCap = dashCap,
            DashOffset = float.IsFinite(dashOffset) ? dashOffset : 0f,
            DashPattern = dash,
            Alignment = alignment,
            Compound = compound,
            CustomStart = customStart,
            CustomEnd = customEnd,
            Brush = brush,
        };
    }

    /// <summary>
    /// Reads a count followed by that many floats, with non-finite entries replaced by 0. A count
    /// of 0 succeeds with an empty array.
    /// </summary>
    private static bool ReadFloatArray(ReadOnlySpan<byte> o, ref int at, out float[] values)
    {
        values = Array.Empty<float>();
        if (!Le.InRange(at, 4, o.Length))
        {
            return false;
        }
        var count = Le.U32(o, at);
        if (count > MaxSmallArray || !Le.InRange(at + 4, count * 4L, o.Length))
        {
            return false;
        }
        values = new float[count];
        for (var i = 0; i < (int)count; i++)
        {
            var v = Le.F32(o, at + 4 + i * 4);
            values[i] = float.IsFinite(v) ? v : 0f;
        }
        at += 4 + (int)count * 4;
        return true;
    }

    /// <summary>
    /// The record is a byte size followed by that many bytes. A cap body that fails to parse yields
    /// a null cap, but the record still counts as consumed, so the pen reader continues.
    /// </summary>
    private static bool ReadCustomCapRecord(ReadOnlySpan<byte> o, ref int at,
        MetafileLimits limits, out PlusCustomCap? cap)
    {
        cap = null;
        if (!Le.InRange(at, 4, o.Length))
        {
            return false;
        }
        var size = Le.U32(o, at);
        if (!Le.InRange(at + 4, size, o.Length))
        {
            return false;
        }
        cap = ReadCustomCap(o.Slice(at + 4, (int)size), limits);
        at += 4 + (int)size;
        return true;
    }

    /// <summary>
    /// Parses a custom-cap body. Null when the payload is malformed.
    /// </summary>
    public static PlusCustomCap? ReadCustomCap(ReadOnlySpan<byte> c, MetafileLimits limits)
    {
        if (c.Length < 8)
        {
            return null;
        }

        // The arrow form needs 44 bytes: width 8, height 12, middle inset 16, filled flag 20,
        // width scale 40.
        if (Le.U32(c, 4) == 1) // adjustable-arrow marker style
        {
            if (c.Length < 44)
            {
                return null;
            }
            return new PlusCustomCap
            {
                IsArrow = true,
                ArrowWidth = Bounded(Le.F32(c, 8)),
                ArrowHeight = Bounded(Le.F32(c, 12)),
                MiddleInset = Bounded(Le.F32(c, 16)),
                Filled = Le.U32(c, 20) != 0,
                WidthScale = Factor(Le.F32(c, 40)),
            };
        }

        // The path-based form has a 56-byte header with flags at 8, base inset at 16 and width
        // scale at 36. Size-prefixed fill and line paths follow.
        if (c.Length < 56)
        {
            return null;
        }
        var style = Le.U32(c, 8);
        var at = 56;
        SKPath? fill = null;
        SKPath? line = null;
        // Missing or malformed cap paths just leave FillPath or LinePath null instead of rejecting
        // the cap.
        if ((style & 0x1) != 0 && Le.InRange(at, 4, c.Length))
        {
            var size = Le.U32(c, at);
            if (Le.InRange(at + 4, size, c.Length))
            {
                fill = ReadPath(c.Slice(at + 4, (int)size), limits, out _);
                // at moves only after a fill path was read, so the line path is looked for right
                // after it.
                at += 4 + (int)size;
            }
        }
        if ((style & 0x2) != 0 && Le.InRange(at, 4, c.Length))
        {
            var size = Le.U32(c, at);
            if (Le.InRange(at + 4, size, c.Length))
            {
                line = ReadPath(c.Slice(at + 4, (int)size), limits, out _);
            }
        }

        return new PlusCustomCap
        {
            BaseInset = Bounded(Le.F32(c, 16)),
            WidthScale = Factor(Le.F32(c, 36)),
            FillPath = fill,
            LinePath = line,
        };
    }

    // --- Region -----------------------------------------------------------

    /// <summary>Parses a region object into its node tree.</summary>
    public static PlusRegion? ReadRegion(ReadOnlySpan<byte> o, MetafileLimits limits, out string? error)
    {
        error = null;
        // The region body is a 12-byte header with the root node starting at offset 8.
        if (o.Length < 12)
        {
            error = "region-short";
            return null;
        }

        var at = 8;
        // The node budget is shared through ref across the whole recursion, so it bounds the total
        // node count and not just one branch. It is never above 65536.
        var budget = Math.Min(limits.MaxRegionRects, 65536);
        var root = ReadRegionNode(o, ref at, 0, ref budget, limits, out error);
        return root == null ? null : new PlusRegion(root);
    }

    private static PlusRegionNode? ReadRegionNode(ReadOnlySpan<byte> o, ref int at, int depth,
        ref int budget, MetafileLimits limits, out string? error)
    {
        error = null;
        // The budget is decremented on every entry, so each node, including leaves, costs one
        // unit, and the check fails once it reaches zero.
        if (depth > MaxRegionDepth || budget-- <= 0)
        {
            error = "region-complexity";
            return null;
        }
        if (!Le.InRange(at, 4, o.Length))
        {
            error = "region-short";
            return null;
        }

        var type = Le.U32(o, at);
        at += 4;
        switch (type)
        {
            // Types 1 through 5 combine two subtrees that follow back to back. The left child is
            // read fully before the right, and both advance the shared offset.
            case 1: // combining nodes with two children
            case 2:
            case 3:
            case 4:
            case 5:
                var left = ReadRegionNode(o, ref at, depth + 1, ref budget, limits, out error);
                if (left == null)
                {
                    return null;
                }
                var right = ReadRegionNode(o, ref at, depth + 1, ref budget, limits, out error);
                return right == null ? null : new PlusRegionNode { Type = type, Left = left, Right = right };

            case 0x10000000: // rect
                if (!TryReadRect(o, at, false, out var rect))
                {
                    error = "region-rect";
                    return null;
                }
                // The rect leaf is the 16-byte float form, not the compressed one.
                at += 16;
                return new PlusRegionNode { Type = type, Rect = rect };

            case 0x10000001: // path
                if (!Le.InRange(at, 4, o.Length))
                {
                    error = "region-path";
                    return null;
                }
                var pathSize = Le.U32(o, at);
                if (!Le.InRange(at + 4, pathSize, o.Length))
                {
                    error = "region-path";
                    return null;
                }
                // A nested path failure passes its own error code up, such as "path-points".
                var path = ReadPath(o.Slice(at + 4, (int)pathSize), limits, out error);
                at += 4 + (int)pathSize;
                return path == null ? null : new PlusRegionNode { Type = type, Path = path };

            // These leaf types carry no payload past the 4-byte type.
            case 0x10000002: // empty or infinite
            case 0x10000003:
                return new PlusRegionNode { Type = type };

            default:
                error = "region-node-type";
                return null;
        }
    }

    // --- Font / string format ---------------------------------------------

    public static PlusFont? ReadFont(ReadOnlySpan<byte> o, out string? error)
    {
        error = null;
        // Font layout: em size 4, unit 8, style 12, name length in UTF-16 units at 20, then the
        // name from offset 24.
        if (o.Length < 24)
        {
            error = "font-short";
            return null;
        }

        var emWidth = Le.F32(o, 4);
        var unit = Le.I32(o, 8);
        var style = Le.I32(o, 12);
        var length = Le.U32(o, 20);
        if (length > 256 || !Le.InRange(24, length * 2L, o.Length))
        {
            error = "font-name";
            return null;
        }

        // The name bytes are reinterpreted as UTF-16 chars and trailing NULs are trimmed. A name
        // that ends up empty falls back to "Arial".
        var name = new string(MemoryMarshal.Cast<byte, char>(o.Slice(24, (int)length * 2)))
            .TrimEnd('\0');
        return new PlusFont
        {
            EmSize = float.IsFinite(emWidth) ? Math.Abs(emWidth) : 0f,
            Unit = unit,
            Style = style,
            Family = name.Length == 0 ? "Arial" : name,
        };
    }

    public static PlusStringFormat? ReadStringFormat(ReadOnlySpan<byte> o, out string? error)
    {
        error = null;
        // Needs a 60-byte fixed header. The tab-stop count is at 52, and the stops follow from
        // offset 60.
        if (o.Length < 60)
        {
            error = "stringformat-short";
            return null;
        }

        var stops = Le.I32(o, 52);
        float[] tabs = Array.Empty<float>();
        // An invalid or oversized tab count quietly gives no tab stops instead of failing the
        // format.
        if (stops > 0 && stops <= MaxSmallArray && Le.InRange(60, stops * 4L, o.Length))
        {
            tabs = new float[stops];
            for (var i = 0; i < stops; i++)
            {
                // Each tab stop is clamped to 0..1000000, and a non-finite one becomes 0.
                tabs[i] = FiniteIn(o, 60 + i * 4, 0f, 0f, 1_000_000f);
            }
        }

        // Tracking falls back to 1 when non-finite and is clamped to 0.01..100. Margins are
        // clamped to 0..100.
        return new PlusStringFormat
        {
            Flags = Le.U32(o, 4),
            Alignment = Le.I32(o, 12),
            LineAlignment = Le.I32(o, 16),
            FirstTabOffset = FiniteIn(o, 28, 0f, 0f, 1_000_000f),
            HotkeyPrefix = Le.I32(o, 32),
            LeadingMargin = FiniteIn(o, 36, 0f, 0f, 100f),
            TrailingMargin = FiniteIn(o, 40, 0f, 0f, 100f),
            Tracking = FiniteIn(o, 44, 1f, 0.01f, 100f),
            TabStops = tabs,
        };
    }

    /// <summary>
    /// Maps non-finite values to 0 and clamps everything else to -1000..1000, e.g. 5000 becomes
    /// 1000.
    /// </summary>
    internal static float Bounded(float v) =>
        float.IsFinite(v) ? Math.Clamp(v, -1_000f, 1_000f) : 0f;

    /// <summary>A positive factor capped at 1000; anything else means 1.</summary>
    internal static float Factor(float v) =>
        float.IsFinite(v) && v > 0f ? Math.Min(v, 1_000f) : 1f;

    /// <summary>A little-endian float at <paramref name="at"/>, clamped; fallback when non-finite.</summary>
    internal static float FiniteIn(ReadOnlySpan<byte> s, int at, float fallback, float min, float max)
    {
        // The fallback is used only for NaN or infinity. It is not clamped, so it may lie outside
        // min..max.
        var v = Le.F32(s, at);
        return float.IsFinite(v) ? Math.Clamp(v, min, max) : fallback;
    }
}
