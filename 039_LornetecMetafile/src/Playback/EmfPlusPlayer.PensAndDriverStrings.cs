/*
 * Turns EMF+ pen strokes and driver-string text into Skia drawing calls, and supplies the 8×8
 * hatch pixel test. A stroke enters at StrokeOutline, which works out the pen width and an
 * optional pen-space matrix. StrokePath then sets up the shared stroke paint, draws the body with
 * cap insets trimmed off, and passes the open ends to DrawPenCaps and DrawCap. Driver strings
 * resolve a font and a brush, then map each code to a typeface and glyph through two caches. The
 * glyphs, faces and positions are collected in pooled arrays and passed as one run to
 * DrawGlyphRun.
 */
using System.Buffers;
using Lornetec.Metafile.Abstractions;
using Lornetec.Metafile.EmfPlus;
using SkiaSharp;

namespace Lornetec.Metafile.Playback;

/// <summary>
/// Plays EMF+ records onto an SKCanvas.
/// </summary>
internal sealed partial class EmfPlusPlayer : IDisposable
{
    // Whether pixel (x, y) of a style's 8×8 hatch cell is set. The percentage styles compare
    // against the 8×8 threshold table.
    internal static bool HatchOn(int style, int x, int y)
    {
        // x and y index a row-major 8×8 cell, so both must be in 0..7. Masking with & 3 or & 7
        // gives a non-negative residue even when x - y is negative, so the diagonal styles wrap
        // cleanly across cell edges.
        switch (style)
        {
            // Single lines along the top row, the left column, the main diagonal, the
            // anti-diagonal, and their crosses.
            case 0: return y == 0;
            case 1: return x == 0;
            case 2: return x == y;
            case 3: return x == 7 - y;
            case 4: return x == 0 || y == 0;
            case 5: return x == y || x == 7 - y;
            // Diagonals repeating every 4 pixels; the &lt;= 1 and "is 2 or 3" forms widen them to
            // two pixels.
            case 18: return ((x - y) & 3) == 0;
            case 19: return ((x + y) & 3) == 3;
            case 20: return ((x - y) & 3) <= 1;
            case 21: return ((x + y) & 3) is 2 or 3;
            // Diagonal every 8 pixels with three-pixel-wide stripes.
            case 22: return ((x - y) & 7) <= 2;
            case 23: return ((x + y) & 7) is 5 or 6 or 7;
            // Vertical or horizontal stripes every 4 or every 2 pixels, one or two pixels thick.
            case 24: return (x & 3) == 0;
            case 25: return (y & 3) == 0;
            case 26: return (x & 1) == 0;
            case 27: return (y & 1) == 0;
            case 28: return (x & 3) <= 1;
            case 29: return (y & 3) <= 1;
            // Only x == y (or x + y == 7) can satisfy the % 8 test inside the cell, so these draw
            // half a diagonal in the top four rows.
            case 30: return (x - y) % 8 == 0 && y < 4;
            case 31: return (x + y) % 8 == 7 && y < 4;
            // Half-length top-row and left-column segments.
            case 32: return y == 0 && x < 4;
            case 33: return x == 0 && y < 4;
            case 43: return (x % 2 == 0) && (y % 4 == 0) || (y % 2 == 0) && (x % 4 == 0);
            case 48: return x % 4 == 0 || y % 4 == 0;
            // Checkerboards with 2×2 and 4×4 squares.
            case 49: return (x / 2 + y / 2) % 2 == 0;
            case 50: return (x / 4 + y / 4) % 2 == 0;
            // Diamond around the cell centre (3.5, 3.5). For example (3,3) gives 0.5 + 0.5 = 1 and
            // is set, while (0,3) gives 3.5 + 0.5 = 4 and is not.
            case 52: return Math.Abs(x - 3.5) + Math.Abs(y - 3.5) <= 3;
            case 6: case 7: case 8: case 9: case 10: case 11:
            case 12: case 13: case 14: case 15: case 16: case 17:
                // A percentage style scales its percent onto 0..64. Style 12 gives 50 * 64 / 100 =
                // 32, so a pixel is set where its dither entry is below 32. Integer division
                // truncates, so style 6 gives 5 * 64 / 100 = 3.
                return HatchDither[y * 8 + x] < ThresholdOf(style) * 64 / 100;
            default:
                // Any style not listed here falls back to a fixed threshold of 16.
                return HatchDither[y * 8 + x] < 16;
        }
    }

    /// <summary>
    /// Maps percentage hatch styles 6..16 to their percent. Every other input, including 17,
    /// returns 90, so it only gives meaningful values for the styles HatchOn sends here.
    /// </summary>
    private static int ThresholdOf(int a)
    {
        switch (a)
        {
            case 6: return 5;
            case 7: return 10;
            case 8: return 20;
            case 9: return 25;
            case 10: return 30;
            case 11: return 40;
            case 12: return 50;
            case 13: return 60;
            case 14: return 70;
            case 15: return 75;
            case 16: return 80;
            default: return 90;
        }
    }

    private float StrokeUnitScale(PlusPen p, out float scale)
    {
        // Pen width in world units; scale is the device scale of the current matrix.
        SKMatrix m = CurrentMatrix();
        // The square root of the absolute determinant is the mean linear scale of the matrix. A
        // uniform scale of 2 gives sqrt(4) = 2, and a mirrored matrix still gives a positive
        // value.
        scale = MathF.Sqrt(MathF.Abs(m.ScaleX * m.ScaleY - m.SkewX * m.SkewY));
        float width = p.Width;
        // A pen in any unit other than world is converted with the first component of UnitToWorld,
        // then divided by the device scale. The scale > 0 test avoids dividing by zero on a
        // degenerate matrix.
        if (p.Unit != PlusUnit.World && scale > 0f)
            width = width * UnitToWorld((byte)p.Unit).Item1 / scale;
        // NaN or infinite widths become 0, which StrokeOutline later raises to one device unit.
        return float.IsFinite(width) ? width : 0f;
    }

    private static SKMatrix? PenBrushMatrix(PlusPen p)
    {
        SKMatrix? m = p.Transform;
        // Returns null for a missing, identity, non-finite or non-invertible pen transform, so
        // callers only see a matrix they can invert.
        if (m is { } t && !t.IsIdentity
            && IsFiniteMatrix(in t) && t.TryInvert(out _))
        {
            // Only the linear part of the pen transform applies to the stroke.
            t.TransX = 0f;
            t.TransY = 0f;
            return t;
        }
        return null;
    }

    private void StrokeOutline(SKPath path, PlusPen pen)
    {
        // TryClipToFloatLimits supplies the output matrix; when it fails, nothing is drawn.
        if (pen == null || path.IsEmpty || !TryClipToFloatLimits(out SKMatrix mOut))
            return;
        float width = StrokeUnitScale(pen, out float det);
        SKPath? noTransform = null;
        SKMatrix? penMatrix = null;
        SKMatrix? penTransform = PenBrushMatrix(pen);
        // The path is taken back into pen space with the inverse matrix, and the pen matrix is
        // folded into the output matrix. The stroke is then laid down in pen space, so a sheared
        // or non-uniform pen transform reshapes the stroke outline itself.
        if (penTransform != null && penTransform.Value.TryInvert(out SKMatrix back))
        {
            // Stroke in the pen's space only while both composed matrices stay finite.
            SKMatrix mwOut = mOut.PreConcat(penTransform.Value);
            SKMatrix ctmIn = CurrentMatrix().PreConcat(penTransform.Value);
            if (IsFiniteMatrix(in mwOut) && IsFiniteMatrix(in ctmIn))
            {
                noTransform = new SKPath(path);
                noTransform.Transform(back);
                path = noTransform;
                mOut = mwOut;
                penMatrix = penTransform;
                // The device scale is recomputed from the pen-space matrix so the minimum-width
                // rule below uses the scale the stroke is actually drawn at.
                det = MathF.Sqrt(MathF.Abs(
                    ctmIn.ScaleX * ctmIn.ScaleY - ctmIn.SkewX * ctmIn.SkewY));
            }
        }
        try
        {
            // The negated comparison also rejects NaN, so a degenerate matrix draws nothing.
            if (!(det > 0f)) return;
            // One device unit expressed in stroke units is 1/det. With det = 4 a hairline width of
            // 0 becomes 0.25, so no stroke vanishes below one device pixel.
            width = Math.Max(width, 1f / det);
            StrokePath(path, pen, mOut, width, penMatrix);
        }
        finally { noTransform?.Dispose(); }
    }

    private void StrokePath(SKPath path, PlusPen pen, SKMatrix mOut, float scale, SKMatrix? penMatrix)
    {
        // Any open path scope is ended and the output matrix is installed before the paint is
        // configured, so the stroke is drawn in the prepared coordinate space.
        EndPathScope();
        _c.SetMatrix(mOut);
        bool hasDash;
        float[] da = pen.DashPattern;
        // Line styles 1 to 5 always dash. Style 0 dashes only when the pen carries a non-empty
        // custom pattern.
        if (pen.LineStyle is >= 1 and <= 5)
            hasDash = true;
        else
            hasDash = pen.LineStyle == 0 && da is { Length: > 0 };
        // Matching start and end caps whose byte value is at most 2 can be drawn by Skia's native
        // cap. All other combinations get butt ends here and explicit cap geometry later.
        bool symCap = pen.StartCap == pen.EndCap && (byte)pen.StartCap <= 2;

        _strokePaint.StrokeWidth = scale;
        _strokePaint.StrokeJoin = pen.Join switch
        {
            1 => SKStrokeJoin.Bevel,
            2 => SKStrokeJoin.Round,
            _ => SKStrokeJoin.Miter
        };
        _strokePaint.StrokeMiter = pen.MiterLimit;
        // Dashed strokes take their end shape from the dash cap, which also applies to each dash.
        // Value 2 is the only one mapped to round.
        _strokePaint.StrokeCap = hasDash
            ? (pen.DashCap == 2 ? SKStrokeCap.Round : SKStrokeCap.Butt)
            : (symCap ? LineCapMap(pen.StartCap) : SKStrokeCap.Butt);
        _strokePaint.PathEffect = hasDash ? DashEffect(pen, scale) : null;

        // When the brush cannot be applied, the freshly created dash effect is released and
        // nothing is drawn.
        if (!ApplyPenBrush(pen.Brush, _strokePaint, SKPaintStyle.Stroke))
        {
            _strokePaint.PathEffect?.Dispose();
            return;
        }
        // The path is drawn in the pen's space, so the brush is mapped back out of it.
        if (penMatrix != null && _strokePaint.Shader is { } sh
            && penMatrix.Value.TryInvert(out SKMatrix bmInv))
        {
            // WithLocalMatrix produces a new shader, so the original is disposed once it has been
            // replaced on the paint.
            _strokePaint.Shader = sh.WithLocalMatrix(bmInv);
            sh.Dispose();
        }

        if (pen.Compound)
            _r.Note("pen-compound");
        if (pen.Alignment != 0)
            _r.Note("pen-inset");

        // Caps are drawn separately whenever the native cap was not used, or when dashing replaced
        // the line cap with the dash cap.
        bool drawCaps = !symCap || hasDash;
        // Cap offsets from CapPlaneOffset are in pen widths and are multiplied by the stroke
        // width. This pulls the line back so it does not poke through an arrow or custom cap.
        float startInset = CapPlaneOffset(pen.StartCap, pen.CustomStart) * scale;
        float endInset = CapPlaneOffset(pen.EndCap, pen.CustomEnd) * scale;
        if (startInset > 0f || endInset > 0f)
        {
            using SKPath withoutCapInsets = AfterCapInsets(path, startInset, endInset);
            _c.DrawPath(withoutCapInsets, _strokePaint);
        }
        else
        {
            _c.DrawPath(path, _strokePaint);
        }
        // Caps are placed at the untrimmed path ends, so they sit where the original contour
        // stopped.
        if (drawCaps)
            DrawPenCaps(path, pen, scale);

        // The dash effect is disposed and cleared before the reset, so the next user of the shared
        // paint starts without it.
        _strokePaint.PathEffect?.Dispose();
        _strokePaint.PathEffect = null;
        ResetPaint(_strokePaint);
    }

    private static SKStrokeCap LineCapMap(PlusLineCap cap) => cap switch
    {
        PlusLineCap.Square => SKStrokeCap.Square,
        PlusLineCap.Round => SKStrokeCap.Round,
        _ => SKStrokeCap.Butt
    };

    private static SKPathEffect? DashEffect(PlusPen p, float scale)
    {
        // Built-in styles use fixed dash and gap lengths in pen widths. Other styles use the pen's
        // custom pattern, and a null pattern counts as empty.
        float[] pattern = p.LineStyle switch
        {
            1 => new float[] { 3, 1 },
            2 => new float[] { 1, 1 },
            3 => new float[] { 3, 1, 1, 1 },
            4 => new float[] { 3, 1, 1, 1, 1, 1 },
            _ => p.DashPattern ?? Array.Empty<float>()
        };
        if (pattern.Length == 0) return null;
        // Skia needs an even number of intervals, so an odd pattern is repeated once. For example
        // {3,1,1} becomes 3,1,1,3,1,1.
        int n = pattern.Length % 2 == 0 ? pattern.Length : pattern.Length * 2;
        var intervals = new float[n];
        float sum = 0f;
        float inset = p.DashCap == 2 ? 1f : 0f;                  // Round cap protrudes pen/2.
        for (int i = 0; i < n; i++)
        {
            // Every entry is kept at least 0.01 so no interval is zero or negative.
            float v = Math.Max(pattern[i % pattern.Length], 0.01f);
            // With a round dash cap each dash loses one pen width and each gap gains one. Style 1
            // {3,1} at width 2 becomes dash (3-1)*2 = 4 and gap (1+1)*2 = 4, so the visible dash
            // with its rounded ends keeps its intended length.
            v = i % 2 == 0 ? Math.Max(v - inset, 0.01f) : v + inset;
            intervals[i] = v * scale;
            sum += intervals[i];
        }
        // A total of zero or a non-finite total yields no effect, which leaves the stroke solid.
        // The offset is scaled into the same units as the intervals.
        return sum > 0f && float.IsFinite(sum)
            ? SKPathEffect.CreateDash(intervals, p.DashOffset * scale)
            : null;
    }

    /// <summary>
    /// Returns how far, in pen widths, a custom cap reaches back along the line. For an arrow this
    /// is ArrowHeight minus MiddleInset, clamped at 0; otherwise it is BaseInset, clamped at 0.
    /// Either value is multiplied by WidthScale. Any non-custom cap, or a custom cap with no data,
    /// gives 0.
    /// </summary>
    private static float CapPlaneOffset(PlusLineCap legacy, PlusCustomCap custom)
    {
        if (legacy == PlusLineCap.Custom)
        {
            if (custom is { IsArrow: true })
                return Math.Max(custom.ArrowHeight - custom.MiddleInset, 0f) * custom.WidthScale;
            if (custom != null)
                return Math.Max(custom.BaseInset, 0f) * custom.WidthScale;
        }
        return 0f;
    }

    private static SKPath AfterCapInsets(SKPath path, float startInset, float endInset)
    {
        using var builder = new SKPathBuilder();
        // Iterates the path contour by contour without forcing contours closed.
        using var measure = new SKPathMeasure(path, false, 1f);
        do
        {
            float length = measure.Length;
            if (measure.IsClosed)
            {
                // Closed contours keep their full length.
                measure.GetSegment(0f, length, builder, true);
                builder.Close();
                continue;
            }
            // An open contour that is no longer than both insets together is dropped completely
            // rather than drawn inverted.
            if (length <= startInset + endInset)
                continue;
            // The contour is trimmed at both ends. With length 10, start 2 and end 3, the segment
            // runs from 2 to 7.
            measure.GetSegment(startInset, length - endInset, builder, true);
        }
        while (measure.NextContour());
        return builder.Detach();
    }

    private void DrawPenCaps(SKPath path, PlusPen p, float scale)
    {
        using var capCommands = new SKPathBuilder();
        using var measure = new SKPathMeasure(path, false, 1f);
        using SKPaint stroke = _strokePaint.Clone();
        stroke.PathEffect = null;
        // Caps are placed on the ends of open contours only.
        do
        {
            float length = measure.Length;
            if (measure.IsClosed || length <= 0f)
                continue;
            // The start tangent is reversed so that "outward" points away from the line at both
            // ends.
            if (measure.GetPositionAndTangent(0f, out SKPoint at, out SKPoint t))
                DrawCap(capCommands, stroke, p.StartCap, p.CustomStart, at,
                    new SKPoint(-t.X, -t.Y), scale);
            if (measure.GetPositionAndTangent(length, out at, out t))
                DrawCap(capCommands, stroke, p.EndCap, p.CustomEnd, at, t, scale);
        } while (measure.NextContour());
        using SKPath caps = capCommands.Detach();
        if (caps.IsEmpty)
            return;
        using SKPaint fill = _strokePaint.Clone();
        fill.Style = SKPaintStyle.Fill;
        fill.PathEffect = null;
        _c.DrawPath(caps, fill);
    }

    private void DrawCap(
        SKPathBuilder path, SKPaint stroke, PlusLineCap cap, PlusCustomCap custom,
        SKPoint endpoint, SKPoint outward, float penWidth)
    {
        // A zero or NaN tangent gives no direction, so no cap is drawn.
        float len = MathF.Sqrt(outward.X * outward.X + outward.Y * outward.Y);
        if (!(len > 0f)) return;
        // ux is the unit direction pointing out of the line end, and px is ux turned a quarter
        // turn; together they form the cap's local frame.
        var ux = new SKPoint(outward.X / len, outward.Y / len);
        var px = new SKPoint(-ux.Y, ux.X);
        switch (cap)
        {
            case PlusLineCap.Square:
                path.MoveTo(PC(-.5f, 0f, penWidth, endpoint, ux, px));
                path.LineTo(PC(.5f, 0f, penWidth, endpoint, ux, px));
                path.LineTo(PC(.5f, .5f, penWidth, endpoint, ux, px));
                path.LineTo(PC(-.5f, .5f, penWidth, endpoint, ux, px));
                path.Close();
                break;
            case PlusLineCap.Round:
                // The plain round cap uses radius penWidth/2, matching the stroke's half-width,
                // while the round anchor below uses the full pen width.
                path.AddCircle(endpoint.X, endpoint.Y, penWidth / 2f);
                break;
            case PlusLineCap.Triangle:
                path.MoveTo(PC(-.5f, 0f, penWidth, endpoint, ux, px));
                path.LineTo(PC(0f, .5f, penWidth, endpoint, ux, px));
                path.LineTo(PC(.5f, 0f, penWidth, endpoint, ux, px));
                path.Close();
                break;
            case PlusLineCap.SquareAnchor:
                path.MoveTo(PC(-1f, -1f, penWidth, endpoint, ux, px));
                path.LineTo(PC(1f, -1f, penWidth, endpoint, ux, px));
                path.LineTo(PC(1f, 1f, penWidth, endpoint, ux, px));
                path.LineTo(PC(-1f, 1f, penWidth, endpoint, ux, px));
                path.Close();
                break;
            case PlusLineCap.RoundAnchor:
                path.AddCircle(endpoint.X, endpoint.Y, penWidth);
                break;
            case PlusLineCap.DiamondAnchor:
                path.MoveTo(PC(0f, 1f, penWidth, endpoint, ux, px));
                path.LineTo(PC(1f, 0f, penWidth, endpoint, ux, px));
                path.LineTo(PC(0f, -1f, penWidth, endpoint, ux, px));
                path.LineTo(PC(-1f, 0f, penWidth, endpoint, ux, px));
                path.Close();
                break;
            case PlusLineCap.ArrowAnchor:
                path.MoveTo(PC(0f, 1f, penWidth, endpoint, ux, px));
                path.LineTo(PC(1f, -1f, penWidth, endpoint, ux, px));
                path.LineTo(PC(-1f, -1f, penWidth, endpoint, ux, px));
                path.Close();
                break;
            case PlusLineCap.Custom:
                if (custom is { IsArrow: true })
                {
                    // Arrow dimensions are in scaled pen widths. A filled arrow is a quad whose
                    // back vertex is pulled toward the tip by MiddleInset.
                    float s = penWidth * custom.WidthScale;
                    float h = custom.ArrowHeight;
                    float hw = custom.ArrowWidth / 2f;
                    if (custom.Filled)
                    {
                        path.MoveTo(PC(0f, 0f, s, endpoint, ux, px));
                        path.LineTo(PC(hw, -h, s, endpoint, ux, px));
                        path.LineTo(PC(0f, -h + custom.MiddleInset, s, endpoint, ux, px));
                        path.LineTo(PC(-hw, -h, s, endpoint, ux, px));
                        path.Close();
                    }
                    else
                    {
                        // An unfilled arrow is stroked as two open wings.
                        using var wings = new SKPathBuilder();
                        wings.MoveTo(PC(hw, -h, s, endpoint, ux, px));
                        wings.LineTo(PC(0f, 0f, s, endpoint, ux, px));
                        wings.LineTo(PC(-hw, -h, s, endpoint, ux, px));
                        using SKPath open = wings.Detach();
                        _c.DrawPath(open, stroke);
                    }
                }
                else if (custom != null)
                {
                    // Custom cap paths are mapped into the endpoint's frame, scaled by the pen width.
                    float s = penWidth * custom.WidthScale;
                    // The matrix sends a cap point (x, y) to endpoint + s*x*px + s*y*ux. With s =
                    // 2, the point (1, 0) lands at endpoint + 2*px and the point (0, 1) two units
                    // further outward along the line.
                    SKMatrix cm = new SKMatrix(
                        px.X * s, ux.X * s, endpoint.X,
                        px.Y * s, ux.Y * s, endpoint.Y, 0, 0, 1);
                    // The fill path is appended to the shared builder and filled later by
                    // DrawPenCaps, while the line path is stroked at once with the solid stroke
                    // clone.
                    if (custom.FillPath is { } fill)
                        path.AddPath(fill, ref cm, SKPathAddMode.Append);
                    if (custom.LinePath is { } line)
                    {
                        using var L = new SKPath(line);
                        L.Transform(cm);
                        _c.DrawPath(L, stroke);
                    }
                }
                break;
            default: break;
        }
    }

    private SKTypeface ResolveTypeface(PlusFont font, int codepoint)
    {
        // The codepoint is part of the cache key, so fallback faces chosen for different
        // characters are cached separately. DrawDriverString passes 0 to get the base face for the
        // family.
        var key = (font.Family, font.Bold, font.Italic, codepoint);
        if (!_typefaces.TryGetValue(key, out SKTypeface? face))
        {
            MetafileCharset charset = SymbolEncoding.IsSymbolByteFace(font.Family)
                ? MetafileCharset.Symbol
                : MetafileCharset.Default;
            // Bold maps to weight 700 and regular to 400. Symbol-byte families ask for the symbol
            // charset.
            face = _fonts.Resolve(font.Family, font.Bold ? 700 : 400, font.Italic, charset, codepoint);
            _typefaces[key] = face;
        }
        return face;
    }

    private ushort GlyphOf(SKTypeface face, int codepoint)
    {
        // One font per typeface is cached. Glyph lookup does not depend on the font size, so the
        // 12-point size has no effect on the result.
        if (!_glyphFonts.TryGetValue(face, out SKFont? font))
        {
            font = Track(new SKFont(face, 12f, 1f, 0f));
            _glyphFonts[face] = font;
        }
        // GetGlyph returns 0 for a codepoint the face lacks, and callers treat 0 as missing.
        return font.GetGlyph(codepoint);
    }

    private float FontSizeInWorld(PlusFont font)
    {
        // Unit 0 is taken as already in world units and returned unchanged.
        if (font.Unit == 0)
            return font.EmSize;
        float fontUnit = UnitToWorld((byte)font.Unit).Item2;
        float pageUnit = UnitToWorld(_o.PageUnit()).Item2;
        // The em size is converted by the ratio of the font unit to the page unit, using the
        // second component of UnitToWorld for both. A non-finite ratio returns 0, and
        // DrawDriverString then draws nothing.
        float size = font.EmSize * fontUnit / pageUnit;
        return float.IsFinite(size) ? size : 0f;
    }

    private (SKTypeface Face, ushort Glyph) ResolveGlyph(PlusFont font, SKTypeface face, int codepoint)
    {
        ushort glyph = GlyphOf(face, codepoint);
        if (glyph != 0)
            return (face, glyph);

        // A symbol family is retried using only the low byte of the code. This applies to codes in
        // the 0xF020–0xF0FF private range or the plain 0x20–0xFF range, so 0xF041 and 0x41 both
        // reduce to 0x41.
        if (SymbolEncoding.IsSymbolByteFace(font.Family)
            && (codepoint is >= 0xF020 and <= 0xF0FF || codepoint is >= 0x20 and <= 0xFF))
        {
            int low = codepoint & 0xFF;
            // A symbol-encoded face is queried in its private range (0x41 becomes 0xF041). Other
            // faces translate the byte through SymbolEncoding and retry in the same face.
            if (FaceMetrics.Of(face).IsSymbolEncoded)
            {
                glyph = GlyphOf(face, 0xF000 | low);
                if (glyph != 0)
                    return (face, glyph);
            }
            else
            {
                int mapped = SymbolEncoding.ToUnicode(font.Family, low);
                if (mapped > 0)
                {
                    _r.Note("symbol-remap");
                    // The remapped codepoint also drives the fallback lookup below if the retry
                    // fails.
                    codepoint = mapped;
                    glyph = GlyphOf(face, codepoint);
                    if (glyph != 0)
                        return (face, glyph);
                }
            }
        }

        // Control characters, zero-width space and byte-order marks draw nothing.
        if (codepoint < 0x20 || codepoint is 0x7F or 0x200B or 0xFEFF)
            return (face, (ushort)0);

        // As a last step, a face is resolved for this particular codepoint. The glyph may still be
        // 0, and the caller then skips it.
        SKTypeface fallback = ResolveTypeface(font, codepoint);
        glyph = GlyphOf(fallback, codepoint);
        if (glyph == 0)
            _r.Note("missing-glyph");
        return (fallback, glyph);
    }

    private void DrawDriverString(EmfPlusDrawDriverStringRecord rec, ushort flags)
    {
        int count = rec.GlyphCount;
        if (count == 0)
            return;
        PlusFont? font = GetObject<PlusFont>(rec.FontId, "font");
        if (font == null)
            return;
        PlusBrush? brush = ResolveBrush(flags, rec.Brush);
        if (brush == null || !TryClipToFloatLimits(out SKMatrix m))
            return;

        uint options = rec.Options;
        // Bit 2 marks vertical layout. It is only noted; the glyphs are still placed horizontally.
        if ((options & 2u) != 0u)
            _r.Note("drivestring-vertical");
        if (rec.HasMatrix)
        {
            // The optional text matrix follows the glyph and position arrays. The offset skips the
            // 16-byte fixed fields, then a 16-bit code plus two 32-bit float coordinates for each
            // glyph.
            int offset = 16 + count * 10;
            if (EmfPlusObjectReader.TryReadMatrix(rec.Data, offset, out SKMatrix textMatrix))
                m = m.PreConcat(textMatrix);
        }
        float size = FontSizeInWorld(font);
        if (!(size > 0f))
            return;
        // Bit 1 means the values are character codes. Without it they are glyph indices, which are
        // only valid in the exact family, so a substituted face draws nothing.
        SKTypeface face = ResolveTypeface(font, 0);
        bool codepoints = (options & 1u) != 0u;
        if (!codepoints && !face.FamilyName.Equals(font.Family, StringComparison.OrdinalIgnoreCase))
        {
            _r.Note("glyph-index-without-face");
            return;
        }

        ReadOnlySpan<ushort> glyphs = rec.Glyphs;
        ReadOnlySpan<float> positions = rec.Positions;
        // Rented arrays can be longer than count, so only the first n entries are ever read. The
        // typeface array is cleared on return so the pool keeps no face references.
        ushort[] ids = ArrayPool<ushort>.Shared.Rent(count);
        SKTypeface[] faces = ArrayPool<SKTypeface>.Shared.Rent(count);
        SKPoint[] points = ArrayPool<SKPoint>.Shared.Rent(count);
        try
        {
            int n = 0;
            // With realized advance only the first position is given; the rest follow the advances.
            bool realizedAdvance = (options & 4u) != 0u;
            // The start position always comes from the first coordinate pair, which must exist
            // once count is non-zero.
            SKPoint cursor = new SKPoint(positions[0], positions[1]);
            SKFont? advanceFont = null;
            try
            {
                for (int i = 0; i < count; i++)
                {
                    int code = glyphs[i];
                    int consumed = 1;
                    // In character mode, a valid surrogate pair is combined into one codepoint.
                    // consumed = 2 then makes the loop skip the low half.
                    if (codepoints && char.IsHighSurrogate((char)code) && i + 1 < count
                        && char.IsLowSurrogate((char)glyphs[i + 1]))
                    {
                        code = char.ConvertToUtf32((char)code, (char)glyphs[i + 1]);
                        consumed = 2;
                    }
                    SKTypeface glyphFace;
                    ushort glyph;
                    if (!codepoints)
                    {
                        glyphFace = face;
                        glyph = (ushort)code;
                    }
                    else
                    {
                        (glyphFace, glyph) = ResolveGlyph(font, face, code);
                    }
                    SKPoint at = realizedAdvance
                        ? cursor
                        : new SKPoint(positions[i * 2], positions[i * 2 + 1]);
                    // Missing glyphs and non-finite positions are left out of the run, but in
                    // realized-advance mode they still move the cursor, a missing glyph by 0.
                    if (glyph != 0 && float.IsFinite(at.X) && float.IsFinite(at.Y))
                    {
                        ids[n] = glyph;
                        faces[n] = glyphFace;
                        points[n] = at;
                        n++;
                    }
                    if (realizedAdvance)
                    {
                        // A single advance font is created lazily at the world size with linear
                        // metrics, and its typeface is swapped per glyph because fallback can
                        // change the face. The cursor moves only along x.
                        advanceFont ??= new SKFont(glyphFace, size, 1f, 0f) { LinearMetrics = true };
                        advanceFont.Typeface = glyphFace;
                        float advance = glyph != 0
                            ? advanceFont.GetGlyphWidths(new ReadOnlySpan<ushort>(in glyph), (SKPaint?)null)[0]
                            : 0f;
                        cursor.X += advance;
                    }
                    i += consumed - 1;
                }
            }
            finally
            {
                advanceFont?.Dispose();
            }

            // When every glyph was skipped, nothing is drawn and no decoration is added.
            if (n == 0)
                return;
            DrawGlyphRun(m, font, size, ids.AsSpan(0, n), faces.AsSpan(0, n), points.AsSpan(0, n), brush);
            if (font.Underline || font.Strikeout)
            {
                // Underline and strikeout run from the first kept glyph's x to the last kept
                // glyph's x plus its advance, on the first glyph's baseline.
                SKPoint last = points[n - 1];
                using var lastFont = new SKFont(faces[n - 1], size, 1f, 0f) { LinearMetrics = true };
                ushort lastGlyph = ids[n - 1];
                float end = last.X
                    + lastFont.GetGlyphWidths(new ReadOnlySpan<ushort>(in lastGlyph), (SKPaint?)null)[0];
                DrawTextDecorations(m, font, faces[0], size, points[0].X, end, points[0].Y, brush);
            }
        }
        finally
        {
            ArrayPool<ushort>.Shared.Return(ids);
            ArrayPool<SKTypeface>.Shared.Return(faces, clearArray: true);
            ArrayPool<SKPoint>.Shared.Return(points);
        }
    }
}
