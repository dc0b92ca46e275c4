/*
 * Lays out and rasterizes EMF+ DrawString text. DrawString resolves the font, brush, string format
 * and composite matrix, then maps each character to a glyph and advance. It breaks the text into
 * lines with EmfPlusTextLayout.BreakLines and aligns each line in the layout rectangle. It packs
 * the surviving glyphs into pooled arrays and hands them to DrawGlyphRun, while
 * DrawTextDecorations draws each line's underline and strikeout bars. GetFontVerticalMetrics
 * supplies ascent and line spacing per face and caches them in fontVerticalCache. Drawing methods
 * share canvas and reusablePaint: each applies the configured clip, then sets the canvas matrix,
 * applies the brush and resets the paint after drawing.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using Lornetec.Metafile;
using Lornetec.Metafile.Abstractions;
using Lornetec.Metafile.EmfPlus;
using SkiaSharp;

namespace Lornetec.Metafile.Playback;

/// <summary>
/// Walks the EMF+ records inside a decoded <c>EmfPlus</c> frame and rasterizes them.
/// </summary>
internal sealed partial class EmfPlusPlayer : IDisposable
{
    #region State

    /// <summary>An immutable snapshot of the interpreter's graphics state.</summary>
    private readonly record struct State(
        byte PageUnit,
        float PageScale,
        SKMatrix World,
        SKPath? Clip,
        SKPath? ContainerClip,
        bool SourceCopy,
        byte PixelOffset,
        byte Interpolation,
        SKMatrix ContainerBase,
        SKPath? LocalClip)
    {
        /// <summary>The page unit used to map world coordinates to the page.</summary>
        public byte PageUnit { get; init; } = PageUnit;

        /// <summary>The page scale.</summary>
        public float PageScale { get; init; } = PageScale;

        /// <summary>The current world transform.</summary>
        public SKMatrix World { get; init; } = World;

        /// <summary>The current clip path; <see langword="null"/> when no clip is in effect.</summary>
        public SKPath? Clip { get; init; } = Clip;

        /// <summary>The clip path as it stood entering a container.</summary>
        public SKPath? ContainerClip { get; init; } = ContainerClip;

        /// <summary><see langword="true"/> when source-copy compositing is in effect.</summary>
        public bool SourceCopy { get; init; } = SourceCopy;

        /// <summary>The pixel offset mode.</summary>
        public byte PixelOffset { get; init; } = PixelOffset;

        /// <summary>The interpolation mode.</summary>
        public byte Interpolation { get; init; } = Interpolation;

        /// <summary>The world transform in effect when the current container began.</summary>
        public SKMatrix ContainerBase { get; init; } = ContainerBase;

        /// <summary>Local clip path in global coordinates.</summary>
        public SKPath? LocalClip { get; init; } = LocalClip;

        /// <summary>
        /// Returns <c>0.0f</c> when <see cref="PixelOffset"/> is HighQuality (2) or Half (4); <c>0.5f</c> otherwise.
        /// </summary>
        public float ImageSourceOffset => PixelOffset is 2 or 4 ? 0f : 0.5f;

        /// <summary>
        /// <c>true</c> when the active interpolation mode is nearest-neighbor (5).
        /// </summary>
        public bool NearestNeighbor => Interpolation == 5;

        /// <summary>
        /// The starting state uses pixel units, scale 1, identity world and container transforms,
        /// no clips and source-over compositing.
        /// </summary>
        public static State Default { get; } = new(
            PageUnit: UnitPixel,
            PageScale: 1f,
            World: SKMatrix.Identity,
            Clip: null,
            ContainerClip: null,
            SourceCopy: false,
            PixelOffset: PixelOffsetModeNone,
            Interpolation: InterpolationModeDefault,
            ContainerBase: SKMatrix.Identity,
            LocalClip: null);
    }

    #endregion

    #region Text rendering

    /// <summary>
    /// Draws a glyph run along <paramref name="matrix"/>. <paramref name="origins"/> carry per-glyph baselines
    /// in the matrix's space; the player does not re-layout them. The run is normalized by the matrix's linear
    /// scale, so the font is sized in device units and the matrix carries only the remaining transform.
    /// </summary>
    private void DrawGlyphRun(
        SKMatrix matrix,
        PlusFont font,
        float fontEm,
        ReadOnlySpan<ushort> glyphs,
        ReadOnlySpan<SKTypeface> faces,
        ReadOnlySpan<SKPoint> origins,
        PlusBrush? brush)
    {
        // The linear scale is the square root of the absolute determinant, the geometric mean of
        // the axis scales: ScaleX 2, ScaleY 3 with no skew gives sqrt(6) ≈ 2.449, and a uniform
        // scale of 2 gives 2.
        float linearScale = MathF.Sqrt(MathF.Abs(matrix.ScaleX * matrix.ScaleY - matrix.SkewX * matrix.SkewY));
        // A singular matrix gives 0, and overflow gives infinity or NaN; the negated comparison
        // also rejects NaN, so these runs draw nothing.
        if (!(linearScale > 0) || !float.IsFinite(linearScale))
        {
            return;
        }

        // The font is sized in device units, so fontEm 12 under a scale-2 matrix becomes a 24-unit
        // font.
        float normalizedEm = fontEm * linearScale;
        if (!(normalizedEm > 0) || !float.IsFinite(normalizedEm))
        {
            return;
        }

        // Shrinking by 1/linearScale cancels the linearScale applied to the em size and to every
        // origin below, so glyphs land where the unscaled run would under the full matrix.
        SKMatrix normalized = matrix.PreConcat(SKMatrix.CreateScale(1f / linearScale, 1f / linearScale));

        using SKTextBlobBuilder builder = new();
        using SKPathBuilder? glyphPathBuilder = options.NestingDepth > 0 ? new SKPathBuilder() : null;

        // Consecutive glyphs that share the same typeface instance, compared by reference, form
        // one run with its own SKFont; faces A, A, B, A give runs [0,2), [2,3) and [3,4).
        int runStart = 0;
        while (runStart < glyphs.Length)
        {
            SKTypeface runFace = faces[runStart];
            int runEnd = runStart + 1;
            while (runEnd < glyphs.Length && ReferenceEquals(faces[runEnd], runFace))
            {
                runEnd++;
            }

            ReadOnlySpan<ushort> runGlyphs = glyphs.Slice(runStart, runEnd - runStart);
            // Subpixel positioning and linear metrics keep the fractional origins computed by
            // DrawString instead of snapping them to whole pixels.
            SKFont runFont = new(
                fonts.InkFace(runFace, runGlyphs),
                normalizedEm)
            {
                Subpixel = true,
                LinearMetrics = true,
                Edging = SKFontEdging.Antialias,
            };
            try
            {
                SKFontStyle runStyle = runFace.FontStyle;
                // Synthetic bold is added only when the face is lighter than SemiBold, so a face
                // that is already bold is not thickened twice.
                if (font.Bold && runStyle.Weight < (int)SKFontStyleWeight.SemiBold)
                {
                    runFont.Embolden = true;
                }

                // A -0.25 horizontal skew gives a synthetic slant only to upright faces; faces
                // that are already italic or oblique are left as they are.
                if (font.Italic && runStyle.Slant == SKFontStyleSlant.Upright)
                {
                    runFont.SkewX = -0.25f;
                }

                if (glyphPathBuilder is not null)
                {
                    // Nested playback collects glyph outlines as a path instead of a text blob.
                    for (int glyph = 0; glyph < runGlyphs.Length; glyph++)
                    {
                        using SKPath? outline = runFont.GetGlyphPath(runGlyphs[glyph]);
                        // Glyphs that have no outline, such as spaces, add nothing to the path.
                        if (outline is null)
                        {
                            continue;
                        }

                        SKPoint origin = origins[runStart + glyph];
                        // Each outline is offset by its origin scaled into the same normalized
                        // space as the em size.
                        glyphPathBuilder.AddPath(outline, origin.X * linearScale, origin.Y * linearScale);
                    }
                }
                else
                {
                    // The text-blob path reserves one positioned run per face group and fills its
                    // glyph IDs and scaled positions directly.
                    SKPositionedRunBuffer posRun = builder.AllocatePositionedRun(
                        runFont,
                        runGlyphs.Length);
                    runGlyphs.CopyTo(posRun.Glyphs);
                    Span<SKPoint> positions = posRun.Positions;
                    for (int glyph = 0; glyph < runGlyphs.Length; glyph++)
                    {
                        SKPoint origin = origins[runStart + glyph];
                        positions[glyph] = new SKPoint(origin.X * linearScale, origin.Y * linearScale);
                    }
                }

                // This moves to the next run only after the current run has been emitted; the
                // finally block then disposes this run's font.
                runStart = runEnd;
            }
            finally
            {
                runFont?.Dispose();
            }
        }

        using SKPath? glyphPath = glyphPathBuilder?.Detach();

        using SKTextBlob? blob = glyphPathBuilder is null ? builder.Build() : null;
        // When nothing was collected, the method returns before it touches the clip, the canvas
        // matrix or the paint.
        if (blob is null && glyphPath is null)
        {
            return;
        }

        // The configured clip is applied before the canvas matrix is replaced, so the glyphs draw
        // under the normalized matrix.
        ApplyConfiguredClip();
        canvas.SetMatrix(normalized);

        // When the brush cannot be turned into paint, nothing is drawn.
        if (!TryApplyBrush(brush, reusablePaint, SKPaintStyle.Fill))
        {
            return;
        }

        // The shader coordinates live in the same space as the glyph positions; the matrix scale is
        // factored out of both.
        SKShader? shader = reusablePaint.Shader;
        // WithLocalMatrix returns a new shader, which is assigned before the original is disposed.
        if (shader is not null)
        {
            reusablePaint.Shader = shader.WithLocalMatrix(SKMatrix.CreateScale(linearScale, linearScale));
            shader.Dispose();
        }

        if (blob is not null)
        {
            canvas.DrawText(blob, 0, 0, reusablePaint);
            // GlyphsDrawn counts every glyph in the blob; the nested path branch does not add to
            // it.
            result.GlyphsDrawn += glyphs.Length;
        }
        else
        {
            canvas.DrawPath(glyphPath!, reusablePaint);
        }

        // The shared paint is reset so the next draw does not inherit this brush's shader or
        // color.
        ResetPaint(reusablePaint);
    }

    /// <summary>
    /// Draws underline/strikeout bars for a DrawString line under <paramref name="matrix"/> and the configured clip.
    /// </summary>
    private void DrawTextDecorations(
        SKMatrix matrix,
        PlusFont font,
        SKTypeface face,
        float emPixels,
        float leftDevice,
        float rightDevice,
        float baselineDevice,
        PlusBrush? brush)
    {
        using SKFont measureFont = new(face, emPixels);
        SKFontMetrics metrics = measureFont.Metrics;
        using SKPathBuilder linesBuilder = new();

        if (font.Underline)
        {
            // Y grows downward, so the fallback underline sits 0.1 em below the baseline when the
            // face reports no position.
            float y = (metrics.UnderlinePosition ?? (emPixels * 0.1f));
            // Thickness never drops below 0.02 em; with 20-unit text and no metric, the fallback
            // is 1.0 and the floor 0.4.
            float thickness = Math.Max(metrics.UnderlineThickness ?? (emPixels * 0.05f), emPixels * 0.02f);
            linesBuilder.AddRect(new SKRect(leftDevice, baselineDevice + y, rightDevice, baselineDevice + y + thickness));
        }

        if (font.Strikeout)
        {
            // The fallback strikeout sits 0.3 em above the baseline.
            float y = (metrics.StrikeoutPosition ?? (-emPixels * 0.3f));
            float thickness = Math.Max(metrics.StrikeoutThickness ?? (emPixels * 0.05f), emPixels * 0.02f);
            linesBuilder.AddRect(new SKRect(leftDevice, baselineDevice + y, rightDevice, baselineDevice + y + thickness));
        }

        using SKPath lines = linesBuilder.Detach();
        // With neither underline nor strikeout set, the path is empty and nothing is drawn.
        if (lines.IsEmpty)
        {
            return;
        }

        ApplyConfiguredClip();
        // The bar coordinates are in layout space, so they use the full composite matrix rather
        // than the normalized one used for glyphs.
        canvas.SetMatrix(matrix);

        if (TryApplyBrush(brush, reusablePaint, SKPaintStyle.Fill))
        {
            canvas.DrawPath(lines, reusablePaint);
            ResetPaint(reusablePaint);
        }
    }

    #endregion

    #region Font width estimation

    /// <summary>
    /// Resolves per-face ascent and line-spacing ratios against one em.
    /// </summary>
    private (float ascentEm, float lineSpacingEm) GetFontVerticalMetrics(SKTypeface face)
    {
        // Results are cached per typeface instance, so the font tables of each face are read only
        // once.
        if (fontVerticalCache.TryGetValue(face, out var cached))
        {
            return cached;
        }

        // Start from winAscent + winDescent, converted to em ratios.
        FaceMetrics metrics = FaceMetrics.Of(face);

        // The starting ascent and line spacing come from winAscent and winAscent plus winDescent,
        // each divided by units per em.
        float ascentEm = metrics.WinAscent / metrics.UnitsPerEm;
        float lineSpacingEm = (metrics.WinAscent + metrics.WinDescent) / metrics.UnitsPerEm;

        // Prefer the hhea ascender - descender + lineGap when it is positive.
        try
        {
            byte[]? hheaData = face.GetTableData(0x68686561); // 'hhea'
            if (hheaData is { Length: >= 10 })
            {
                // The hhea fields are big-endian signed 16-bit values at byte offsets 4, 6 and 8.
                // For example, ascender 1900, descender -500, lineGap 0 and 2048 units per em give
                // (1900+500)/2048 ≈ 1.172 em.
                short ascender = (short)((hheaData[4] << 8) | hheaData[5]);
                short descender = (short)((hheaData[6] << 8) | hheaData[7]);
                short lineGap = (short)((hheaData[8] << 8) | hheaData[9]);
                float hheaSpacing = (ascender - descender + lineGap) / metrics.UnitsPerEm;
                // A zero or negative hhea spacing is ignored, and the winAscent-based spacing
                // stays.
                if (hheaSpacing > 0)
                {
                    lineSpacingEm = hheaSpacing;
                }
            }
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            // fall through to winAscent+winDescent
        }

        // A zero UnitsPerEm or bad table values can produce 0, infinity or NaN; these fall back to
        // 0.9 em ascent and 1.15 em spacing.
        if (!(ascentEm > 0) || !float.IsFinite(ascentEm))
        {
            ascentEm = 0.9f;
        }

        if (!(lineSpacingEm > 0) || !float.IsFinite(lineSpacingEm))
        {
            lineSpacingEm = 1.15f;
        }

        // The cache stores the checked values, so later calls never see the invalid intermediates.
        fontVerticalCache[face] = (ascentEm, lineSpacingEm);
        return (ascentEm, lineSpacingEm);
    }

    #endregion

    #region Color conversion

    /// <summary>Converts an 8-bit sRGB channel to linear light using a 2.2 gamma.</summary>
    internal static float SrgbToLinear(byte channel)
    {
        // For example, channel 128 gives (128/255)^2.2 ≈ 0.2195.
        return MathF.Pow(channel / 255f, 2.2f);
    }

    /// <summary>Converts a linear-light value to an 8-bit sRGB channel using a 2.2 gamma.</summary>
    internal static byte LinearToSrgb(float linear)
    {
        // The input is clamped to [0,1] before the inverse power and rounded afterward, so 0.2195
        // maps back to 128, and negative values or values above 1 map to 0 and 255.
        return (byte)Math.Clamp(MathF.Round(MathF.Pow(Math.Clamp(linear, 0f, 1f), 1f / 2.2f) * 255f), 0f, 255f);
    }

    #endregion

    #region Glyph run rendering

    private void DrawString(EmfPlusDrawStringRecord record, ushort flags)
    {
        ReadOnlySpan<char> text = record.Text;
        // Empty text draws nothing.
        if (text.Length == 0)
        {
            return;
        }

        PlusFont font = GetObject<PlusFont>(record.FontId, "font");
        if (font is null)
        {
            return;
        }

        PlusBrush brush = ResolveBrush(flags, record.Brush);
        // A missing brush, or a composite matrix that cannot be obtained, stops the draw.
        if (brush is null || !TryGetComposite(out SKMatrix matrix))
        {
            return;
        }

        // Only format IDs below 64 that hold a string format are used; any other ID falls back to
        // PlusStringFormat.GenericDefault.
        PlusStringFormat format = (record.FormatId < 64 && objectTable[record.FormatId] is PlusStringFormat f) ? f : PlusStringFormat.GenericDefault;
        if ((format.Flags & PlusStringFormat.StringFormatFlagsDirectionVertical) != 0)
        {
            // Vertical text is only noted in the result; the layout below is still horizontal.
            result.Note("drawstring-vertical");
        }

        float normalizedEm = NormalizeFontSize(font);
        ReadOnlySpan<float> rect = record.LayoutRect;
        // The record's rectangle is x, y, width and height, converted here to left, top, right and
        // bottom.
        SKRect layout = new(rect[0], rect[1], rect[0] + rect[2], rect[1] + rect[3]);
        if (!(normalizedEm > 0) || !float.IsFinite(layout.Left) || !float.IsFinite(layout.Top)
            || !float.IsFinite(layout.Right) || !float.IsFinite(layout.Bottom))
        {
            return;
        }

        SKTypeface face = CreateTypeface(font, 0);
        (float ascentEm, float lineSpacingEm) = GetFontVerticalMetrics(face);
        float ascent = ascentEm * normalizedEm;
        float lineSpacing = lineSpacingEm * normalizedEm;

        // Rented arrays can be longer than the text. Each character fills at most one slot, and a
        // surrogate pair fills two slots for two characters, so text.Length slots are enough; only
        // the first measured entries are read.
        char[] chars = ArrayPool<char>.Shared.Rent(text.Length);
        ushort[] glyphIds = ArrayPool<ushort>.Shared.Rent(text.Length);
        SKTypeface[] glyphFaces = ArrayPool<SKTypeface>.Shared.Rent(text.Length);
        float[] advances = ArrayPool<float>.Shared.Rent(text.Length);
        SKPoint[] origins = ArrayPool<SKPoint>.Shared.Rent(text.Length);
        try
        {
            int measured = 0;
            using SKFont measureFont = new(face, normalizedEm) { LinearMetrics = true };
            for (int i = 0; i < text.Length; i++)
            {
                char code = text[i];
                // With hotkey prefixes enabled, a lone '&' is dropped and '&&' keeps one '&':
                // "&File" becomes "File" and "A&&B" becomes "A&B".
                if (format.HotkeyPrefix != 0 && code == '&')
                {
                    if (i + 1 >= text.Length || text[i + 1] != '&')
                    {
                        continue; // skip the marker
                    }
                    i += 1; // && pair: keep the second '&'
                }

                int codePoint = code;
                // A valid surrogate pair is resolved as one code point. Its low half is stored as
                // a separate zero-glyph, zero-advance entry so that chars stay aligned with
                // advances.
                bool surrogatePair = char.IsHighSurrogate(code) && i + 1 < text.Length
                                                                && char.IsLowSurrogate(text[i + 1]);
                if (surrogatePair)
                {
                    codePoint = char.ConvertToUtf32(code, text[i + 1]);
                }

                // Tab, line feed and carriage return get glyph 0 and no advance; BreakLines
                // handles them by their characters.
                bool control = code is '\t' or '\n' or '\r';
                (SKTypeface runFace, ushort glyph) = control
                    ? (face, (ushort)0)
                    : ResolveDrawStringGlyph(font, face, codePoint);
                // The measuring font switches to whichever face resolved the glyph, so fallback
                // faces report their own widths.
                measureFont.Typeface = runFace;
                float advance = 0;
                if (glyph != 0)
                {
                    advance = measureFont.GetGlyphWidths(new ReadOnlySpan<ushort>(in glyph))[0];
                    // Tracking scales each measured advance; glyph 0 keeps an advance of 0.
                    advance *= format.Tracking;
                }

                chars[measured] = code;
                glyphIds[measured] = glyph;
                glyphFaces[measured] = runFace;
                advances[measured] = advance;
                measured++;
                if (surrogatePair)
                {
                    chars[measured] = text[++i];
                    glyphIds[measured] = 0;
                    glyphFaces[measured] = runFace;
                    advances[measured] = 0;
                    measured++;
                }
            }

            bool reversed = (format.Flags & PlusStringFormat.StringFormatFlagsDirectionRightToLeft) != 0;
            float marginLeft = format.LeadingMargin * normalizedEm;
            float marginRight = format.TrailingMargin * normalizedEm;
            // Wrapping applies only when the rectangle has a positive width and NoWrap is clear;
            // otherwise BreakLines receives an infinite width.
            bool setW = layout.Width > 0 && (format.Flags & PlusStringFormat.StringFormatFlagsNoWrap) == 0;
            float wraplength = MathF.Max(layout.Width - marginLeft - marginRight, 0);
            // A tab stop is four ems wide.
            float tabWidth = normalizedEm * 4f;
            List<EmfPlusTextLayout.Line> lines = EmfPlusTextLayout.BreakLines(
                chars.AsSpan(0, measured),
                advances.AsSpan(0, measured),
                setW ? wraplength : float.PositiveInfinity,
                tabWidth,
                (format.Flags & 0x800) != 0); // MeasureTrailingSpaces
            float height = lines.Count * lineSpacing;
            int drawable = lines.Count;
            if (layout.Height > 0 && (format.Flags & PlusStringFormat.StringFormatFlagsLineLimit) != 0)
            {
                // With LineLimit, only whole lines that fit are drawn; height 50 and spacing 14
                // give floor(50.001/14) = 3. The small tolerance lets a height of exactly 42 still
                // hold three lines.
                drawable = Math.Min(drawable, Math.Max(0, (int)MathF.Floor((layout.Height + 0.001f) / lineSpacing)));
                height = drawable * lineSpacing;
            }

            float top = layout.Top;
            // With a positive height, the text block is centered or pushed to the bottom inside
            // the rectangle. With no height, layout.Top is the anchor: center puts the block's
            // middle there, and far puts its bottom there.
            if (layout.Height > 0)
            {
                float offset = format.LineAlignment switch
                {
                    1 => (layout.Height - height) / 2, // Center
                    2 => layout.Height - height, // Far
                    _ => 0
                };
                top += offset;
            }
            else if (format.LineAlignment is 1 or 2)
            {
                top -= format.LineAlignment == 1
                    ? height / 2
                    : height;
            }

            int count = 0;
            for (int lineIndex = 0; lineIndex < drawable; lineIndex++)
            {
                EmfPlusTextLayout.Line line = lines[lineIndex];

                int alignment = format.Alignment;
                // Right-to-left text swaps near (0) and far (2); center (1) is unchanged.
                if (reversed && alignment != 1)
                {
                    alignment = 2 - alignment;
                }

                // With zero width, layout.Left is an anchor point: center straddles it and far
                // ends at it.
                float x = alignment switch
                {
                    1 when layout.Width > 0 => layout.Left + marginLeft + (wraplength - line.Width) / 2, // Center
                    1 => layout.Left - line.Width / 2,
                    2 when layout.Width > 0 => layout.Right - marginRight - line.Width, // Far
                    2 => layout.Left - line.Width - marginRight,
                    _ => layout.Left + marginLeft
                };
                float y = top + lineIndex * lineSpacing + ascent;
                for (int index = line.Start; index < line.End; index++)
                {
                    // Zero glyphs (control characters, low surrogates and unmapped characters) are
                    // dropped, and the rest are packed to the front of the same arrays. Each
                    // origin's x adds the line's per-character offset.
                    if (glyphIds[index] != 0)
                    {
                        glyphIds[count] = glyphIds[index];
                        glyphFaces[count] = glyphFaces[index];
                        origins[count] = new SKPoint(x + line.Offsets[index - line.Start], y);
                        count += 1;
                    }
                }

                // Bars are drawn line by line before the glyphs and before the layout clip below
                // is set, so the text paints over them; lines with no width get no bars.
                if ((font.Underline || font.Strikeout) && line.Width > 0)
                {
                    DrawTextDecorations(
                        matrix,
                        font,
                        face,
                        normalizedEm,
                        x,
                        x + line.Width,
                        y,
                        brush);
                }
            }

            // If every glyph was dropped, only the decorations have been drawn.
            if (count == 0)
            {
                return;
            }

            // The layout clip applies unless the NoClip flag is set or the rectangle has no area.
            bool clip = (format.Flags & 0x4000) == 0 && layout.Width > 0 && layout.Height > 0; // NoClip
            ApplyConfiguredClip();
            // The save lets RestoreToCount undo the layout clip after the run is drawn, even if
            // drawing throws.
            int saveCount = canvas.Save();
            try
            {
                if (clip)
                {
                    // The clip rectangle is in layout coordinates, so it is applied under the full
                    // composite matrix.
                    canvas.SetMatrix(matrix);
                    canvas.ClipRect(layout, SKClipOperation.Intersect, true);
                }

                DrawGlyphRun(
                    matrix,
                    font,
                    normalizedEm,
                    glyphIds.AsSpan(0, count),
                    glyphFaces.AsSpan(0, count),
                    origins.AsSpan(0, count),
                    brush);
            }
            finally
            {
                canvas.RestoreToCount(saveCount);
            }
        }
        finally
        {
            ArrayPool<char>.Shared.Return(chars);
            ArrayPool<ushort>.Shared.Return(glyphIds);
            // Typeface slots are cleared on return so the shared pool does not keep the faces
            // alive.
            ArrayPool<SKTypeface>.Shared.Return(glyphFaces, clearArray: true);
            ArrayPool<float>.Shared.Return(advances);
            ArrayPool<SKPoint>.Shared.Return(origins);
        }
    }

    #endregion
}
