/*
 * Supplies every measurement the math composers need for one typeface, in points for a given em
 * size. Get builds and caches one instance per typeface. It loads the font bytes into harfbuzz to
 * read the OpenType MATH table, and it takes x-height, rule thickness and line pitch from Skia at
 * size 1, so those are em fractions. Harfbuzz values are design units scaled by emPoints /
 * unitsPerEm. Without a MATH table the harfbuzz font is not kept, so glyph lookups report 0 and
 * every constant comes from the fallback table.
 */
using System.Runtime.CompilerServices;
using HarfBuzzSharp;
using SkiaSharp;

namespace Lornetec.Docx.Layout.Engine.MathLayout;

/// <summary>Points→em conversions and harfbuzz MATH metric lookups, scaled from design
/// units to points; fonts without a MATH table use fallback fractions of the em.</summary>
internal sealed class MathFontMetrics
{
    /// <summary>
    /// The cache holds its keys weakly, so an entry lives only as long as its typeface and repeated
    /// Get calls return the same instance.
    /// </summary>
    private static readonly ConditionalWeakTable<SKTypeface, MathFontMetrics> Cache = new();

    /// <summary>
    /// This is null when the font has no MATH table or loading failed. Every lookup tests it to
    /// choose between harfbuzz and fallback values.
    /// </summary>
    private readonly Font? _hbFont;
    private readonly int _unitsPerEm;
    /// <summary>
    /// These em fractions are measured at size 1; the fallback constants and line pitch use them.
    /// </summary>
    private readonly double _xHeightEm;
    private readonly double _ruleEm;
    private readonly double _linePitchEm;

    public bool HasMathTable { get; }

    private MathFontMetrics(Font? font, int unitsPerEm, bool hasMath, double xHeightEm, double ruleEm, double linePitchEm)
    {
        _hbFont = font;
        _unitsPerEm = unitsPerEm;
        HasMathTable = hasMath;
        _xHeightEm = xHeightEm;
        _ruleEm = ruleEm;
        _linePitchEm = linePitchEm;
    }

    /// <summary>Font ascent+descent+leading in points: the vertical pitch of a text line.</summary>
    public double LinePitch(double emPoints)
    {
        // Example: a pitch of 1.2 em at 12 pt gives 14.4 pt.
        return _linePitchEm * emPoints;
    }

    public static MathFontMetrics Get(SKTypeface typeface)
    {
        return Cache.GetValue(typeface, static tf =>
        {
            Font? font = null;
            var hasMath = false;
            // Starts from Skia's units-per-em, or 2048 when Skia reports none. A positive value
            // from the harfbuzz face then replaces it.
            var unitsPerEm = tf.UnitsPerEm > 0 ? tf.UnitsPerEm : 2048;
            try
            {
                using var stream = tf.OpenStream(out var index);
                var data = new byte[stream.Length];
                stream.Read(data, data.Length);
                // Pinning gives harfbuzz a stable address. Duplicate mode makes harfbuzz copy the
                // bytes, which is why the handle can be freed right after.
                var handle = System.Runtime.InteropServices.GCHandle.Alloc(data, System.Runtime.InteropServices.GCHandleType.Pinned);
                try
                {
                    var blob = new Blob(handle.AddrOfPinnedObject(), data.Length, MemoryMode.Duplicate);
                    var face = new Face(blob, index);
                    unitsPerEm = face.UnitsPerEm > 0 ? face.UnitsPerEm : unitsPerEm;
                    hasMath = HbMath.HasData(face.Handle);
                    font = new Font(face);
                }
                finally
                {
                    handle.Free();
                }
            }
            catch
            {
                // Fallback metrics work without a shaping font.
            }

            // These defaults stay whenever Skia reports no usable value.
            double xHeightEm = 0.45, ruleEm = 1.0 / 18, linePitchEm = 1.2;
            // Size 1, horizontal scale 1 and no skew make Skia's metrics come back directly as em
            // fractions.
            using (var sk = new SKFont(tf, 1, 1, 0))
            {
                var m = sk.Metrics;
                if (m.XHeight > 0)           xHeightEm = m.XHeight;
                if (m.UnderlineThickness is { } ut && ut > 0) ruleEm = ut;
                // Skia gives the ascent as a negative value above the baseline, hence the
                // negation. Example: ascent -0.9, descent 0.25 and leading 0.05 give pitch 1.2.
                var pitch = -m.Ascent + m.Descent + m.Leading;
                if (pitch > 0)                linePitchEm = pitch;
            }

            return new MathFontMetrics(hasMath ? font : null, unitsPerEm, hasMath, xHeightEm, ruleEm, linePitchEm);
        });
    }

    /// <summary>Font glyph index for a scalar value; 0 when uncovered.</summary>
    public ushort GlyphIndex(int scalar)
    {
        // Returns 0 both for uncovered scalars and when no MATH-capable font is held; the
        // composers treat 0 as "cannot draw".
        if (_hbFont != null && _hbFont.TryGetGlyph((uint)scalar, out var gid))
        {
            return (ushort)gid;
        }

        return 0;
    }

    /// <summary>A MATH constant scaled to points; percentage constants are handled by
    /// <see cref="Percent"/>. Fallback table covers fonts without a MATH table.</summary>
    public double Constant(OpenTypeMathConstant constant, double emPoints)
    {
        if (_hbFont != null)
        {
            // Example: 250 design units at 1000 units per em and 12 pt give 3 pt.
            return HbMath.hb_ot_math_get_constant(_hbFont.Handle, constant) * emPoints / _unitsPerEm;
        }

        // Fallbacks are em fractions. Example: AxisHeight with x-height 0.45 at 12 pt gives 0.225
        // × 12 = 2.7 pt.
        return FallbackConstant(constant) * emPoints;
    }

    /// <summary>A percentage constant as a unit fraction.</summary>
    public double Percent(OpenTypeMathConstant constant)
    {
        if (_hbFont != null)
        {
            // MATH percentage constants are whole percents, so 70 becomes 0.7.
            return HbMath.hb_ot_math_get_constant(_hbFont.Handle, constant) / 100.0;
        }

        // Without a font this gives 0.5 for the script-script scale, 0.6 for the degree raise and
        // 0.71 for any other constant.
        return constant == OpenTypeMathConstant.ScriptScriptPercentScaleDown ? 0.5
            : constant == OpenTypeMathConstant.RadicalDegreeBottomRaisePercent ? 0.6
            : 0.71;
    }

    /// <summary>Italics correction in points; 0 when the font has no glyph data.</summary>
    public double ItalicCorrection(ushort glyph, double emPoints)
    {
        if (_hbFont == null || glyph == 0)
        {
            return 0;
        }

        return HbMath.hb_ot_math_get_glyph_italics_correction(_hbFont.Handle, glyph) * emPoints / _unitsPerEm;
    }

    /// <summary>Top-accent attachment x in points (-1 sentinel when absent).</summary>
    public double TopAccentAttachment(ushort glyph, double emPoints)
    {
        if (_hbFont == null || glyph == 0)
        {
            // A -1 result makes Accent fall back to half of the accent glyph's advance.
            return -1;
        }

        return HbMath.hb_ot_math_get_glyph_top_accent_attachment(_hbFont.Handle, glyph) * emPoints / _unitsPerEm;
    }

    public double MinConnectorOverlap(double emPoints)
    {
        if (_hbFont == null)
        {
            return 0;
        }

        // Reads only the vertical overlap, which suits the vertical assemblies built here.
        return HbMath.hb_ot_math_get_min_connector_overlap(_hbFont.Handle, Direction.TopToBottom) * emPoints / _unitsPerEm;
    }

    public IReadOnlyList<MathGlyphVariant> VerticalVariants(ushort glyph, double emPoints)
    {
        if (_hbFont == null || glyph == 0)
        {
            return Array.Empty<MathGlyphVariant>();
        }

        uint requested = 0;
        // The first call, with a zero count and no buffer, only asks how many variants exist. The
        // second call fills a buffer of that size and sets count to the number written, and the
        // result is sized from count.
        var total = HbMath.hb_ot_math_get_glyph_variants(_hbFont.Handle, glyph, Direction.TopToBottom, 0, ref requested, null);
        if (total == 0)
        {
            return Array.Empty<MathGlyphVariant>();
        }

        var count = total;
        var buffer = new OpenTypeMathGlyphVariant[total];
        HbMath.hb_ot_math_get_glyph_variants(_hbFont.Handle, glyph, Direction.TopToBottom, 0, ref count, buffer);
        var result = new MathGlyphVariant[count];
        for (var i = 0; i < count; i++)
        {
            // In top-to-bottom direction the advance is the variant's height, scaled to points.
            result[i] = new MathGlyphVariant((ushort)buffer[i].Glyph, buffer[i].Advance * emPoints / _unitsPerEm);
        }

        return result;
    }

    public IReadOnlyList<MathAssemblyPart> VerticalAssembly(ushort glyph, double emPoints)
    {
        if (_hbFont == null || glyph == 0)
        {
            return Array.Empty<MathAssemblyPart>();
        }

        uint requested = 0;
        var italics = 0;
        // Uses the same count-then-fill pattern as VerticalVariants.
        var total = HbMath.hb_ot_math_get_glyph_assembly(_hbFont.Handle, glyph, Direction.TopToBottom, 0, ref requested, null, ref italics);
        if (total == 0)
        {
            return Array.Empty<MathAssemblyPart>();
        }

        var count = total;
        var buffer = new OpenTypeMathGlyphPart[total];
        HbMath.hb_ot_math_get_glyph_assembly(_hbFont.Handle, glyph, Direction.TopToBottom, 0, ref count, buffer, ref italics);
        var result = new MathAssemblyPart[count];
        // One scale factor converts connector lengths and full advances from design units to
        // points.
        var scale = emPoints / _unitsPerEm;
        for (var i = 0; i < count; i++)
        {
            var p = buffer[i];
            // The extender flag marks parts that may repeat to reach a larger size.
            result[i] = new MathAssemblyPart((ushort)p.Glyph, p.StartConnectorLength * scale, p.EndConnectorLength * scale,
                p.FullAdvance * scale, (p.Flags & OpenTypeMathGlyphPartFlags.Extender) != 0);
        }

        return result;
    }

    /// <summary>Conservative per-constant fallback for MATH-less fonts (unit fractions).</summary>
    private double FallbackConstant(OpenTypeMathConstant c)
    {
        // Returns em fractions, which Constant multiplies by emPoints. Several follow the rule
        // thickness or the x-height, so fallback spacing tracks the font. Example:
        // OverbarVerticalGap with ruleEm 1/18 is 3/18 ≈ 0.167 em. Constants not listed, including
        // the percentage ones read through Percent, give 0.
        switch (c)
        {
            case OpenTypeMathConstant.AxisHeight: return _xHeightEm / 2;
            case OpenTypeMathConstant.FractionRuleThickness:
            case OpenTypeMathConstant.OverbarRuleThickness:
            case OpenTypeMathConstant.UnderbarRuleThickness:
            case OpenTypeMathConstant.RadicalRuleThickness:
                return _ruleEm;
            case OpenTypeMathConstant.FractionNumeratorShiftUp: return 0.6;
            case OpenTypeMathConstant.FractionNumeratorDisplayStyleShiftUp: return 0.76;
            case OpenTypeMathConstant.FractionDenominatorShiftDown: return 0.5;
            case OpenTypeMathConstant.FractionDenominatorDisplayStyleShiftDown: return 0.66;
            case OpenTypeMathConstant.FractionNumeratorGapMin:
            case OpenTypeMathConstant.FractionDenominatorGapMin:
                return _ruleEm;
            case OpenTypeMathConstant.FractionNumDisplayStyleGapMin:
            case OpenTypeMathConstant.FractionDenomDisplayStyleGapMin:
                return 3 * _ruleEm;
            case OpenTypeMathConstant.StackTopShiftUp: return 0.45;
            case OpenTypeMathConstant.StackTopDisplayStyleShiftUp: return 0.58;
            case OpenTypeMathConstant.StackBottomShiftDown: return 0.38;
            case OpenTypeMathConstant.StackBottomDisplayStyleShiftDown: return 0.58;
            case OpenTypeMathConstant.StackGapMin: return 3 * _ruleEm;
            case OpenTypeMathConstant.StackDisplayStyleGapMin: return 7 * _ruleEm;
            case OpenTypeMathConstant.SuperscriptShiftUp: return 0.36;
            case OpenTypeMathConstant.SuperscriptShiftUpCramped: return 0.29;
            case OpenTypeMathConstant.SubscriptShiftDown: return 0.2;
            case OpenTypeMathConstant.SuperscriptBottomMin: return _xHeightEm / 4;
            case OpenTypeMathConstant.SubscriptTopMax: return 4 * _xHeightEm / 5;
            case OpenTypeMathConstant.SuperscriptBaselineDropMax: return 0.38;
            case OpenTypeMathConstant.SubscriptBaselineDropMin: return 0.05;
            case OpenTypeMathConstant.SubSuperscriptGapMin: return 4 * _ruleEm;
            case OpenTypeMathConstant.SuperscriptBottomMaxWithSubscript: return 4 * _xHeightEm / 5;
            case OpenTypeMathConstant.SpaceAfterScript: return 0.04;
            case OpenTypeMathConstant.UpperLimitGapMin:
            case OpenTypeMathConstant.LowerLimitGapMin:
                return 2 * _ruleEm;
            case OpenTypeMathConstant.UpperLimitBaselineRiseMin: return 0.3;
            case OpenTypeMathConstant.LowerLimitBaselineDropMin: return 0.3;
            case OpenTypeMathConstant.OverbarVerticalGap:
            case OpenTypeMathConstant.UnderbarVerticalGap:
                return 3 * _ruleEm;
            case OpenTypeMathConstant.OverbarExtraAscender:
            case OpenTypeMathConstant.UnderbarExtraDescender:
                return _ruleEm;
            case OpenTypeMathConstant.RadicalVerticalGap: return 1.25 * _ruleEm;
            case OpenTypeMathConstant.RadicalDisplayStyleVerticalGap: return _ruleEm + _xHeightEm / 4;
            case OpenTypeMathConstant.RadicalExtraAscender: return _ruleEm;
            case OpenTypeMathConstant.RadicalKernBeforeDegree: return 0.28;
            // A negative kern moves what follows the degree leftwards, back over the degree.
            case OpenTypeMathConstant.RadicalKernAfterDegree: return -0.36;
            case OpenTypeMathConstant.AccentBaseHeight: return _xHeightEm;
            case OpenTypeMathConstant.FlattenedAccentBaseHeight: return 1.25 * _xHeightEm;
            case OpenTypeMathConstant.DisplayOperatorMinHeight: return 1.4;
            case OpenTypeMathConstant.DelimitedSubFormulaMinHeight: return 1.5;
            case OpenTypeMathConstant.MathLeading: return 0.15;
            default: return 0;
        }
    }
}

/// <summary>A pre-sized variant glyph and its advance in points.</summary>
internal readonly record struct MathGlyphVariant(ushort Glyph, double AdvancePoints);

/// <summary>One part of a multi-glyph vertical assembly.</summary>
internal readonly record struct MathAssemblyPart(ushort Glyph, double StartConnectorPoints, double EndConnectorPoints,
    double FullAdvancePoints, bool IsExtender);
