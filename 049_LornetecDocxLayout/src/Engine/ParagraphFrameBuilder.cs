using Lornetec.Docx.Layout.Fonts;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

internal static partial class ParagraphFrameBuilder
{
    internal const double ExactBaselineRatio = 0.8017;

    /// <summary>
    /// Derives the paragraph's text alignment from the frame's horizontal
    /// alignment (xAlign). Returns null when the frame sets none.
    /// </summary>
    internal static TextAlignment? FrameHorizontalAlignment(TextFrameProperties? frame) =>
        frame?.XAlign switch
        {
            TablePositionAlignment.Center => TextAlignment.Center,
            TablePositionAlignment.Right or TablePositionAlignment.Outside => TextAlignment.End,
            TablePositionAlignment.Left or TablePositionAlignment.Inside => TextAlignment.Start,
            _ => null,
        };

    public static RunProperties ResolveMarkStyle(ParagraphModel paragraph) => paragraph.MarkRunProperties;

    public static double EmptyLineHeight(ParagraphModel paragraph, LayoutContext ctx) => EmptyLineBox(paragraph, ctx).Height;

    public static LineBox EmptyLineBox(ParagraphModel paragraph, LayoutContext ctx)
    {
        var markStyle = ResolveMarkStyle(paragraph);
        // An empty paragraph takes its height from the paragraph mark's run formatting. It has no
        // minimum height or spacing basis.
        return ResolveLine(paragraph.Properties.LineSpacing, Metrics(markStyle, ctx), grid: ctx.LineGrid, snapToGrid: paragraph.Properties.SnapToGrid);
    }

    public static LineBox ResolveLine(LineSpacing? spacing, FontMetrics metrics, double minHeight = 0d, DocGrid? grid = null, bool snapToGrid = true, double? spacingBasisHeight = null)
    {
        var ascent = metrics.Ascent;
        var descent = metrics.Descent;
        var gap = metrics.LineGap;
        var naturalHeight = Math.Max(metrics.Height, minHeight);
        if (spacing is { } explicitSpacing)
        {
            switch (explicitSpacing.Rule)
            {
                case LineSpacingRule.Exact:
                    // Exact: a fixed line box with the baseline at a fixed
                    // ratio of its height.
                    var exact = explicitSpacing.Value;
                    // The exact value is used as given, ignoring font metrics. The baseline is
                    // always 80.17% of it down from the top.
                    return new LineBox(exact, exact * ExactBaselineRatio) { IsExact = true };

                case LineSpacingRule.AtLeast:
                    var atLeast = explicitSpacing with
                    {
                    };
                    // AtLeast: the line is the larger of the rule's value and the natural height,
                    // and the baseline sits one descent above the bottom. Example: value 18,
                    // natural height 14, descent 3 gives height 18 and baseline 15.
                    return new LineBox(Math.Max(atLeast.Value, naturalHeight), Math.Max(atLeast.Value, naturalHeight) - descent);
            }
        }

        // A missing spacing rule acts as single spacing. Rules other than Exact and AtLeast are
        // read as multipliers.
        var multiplier = spacing?.Value ?? 1d;
        if (snapToGrid && grid is not null && grid.SnapsLines)
        {
            // Grid snapping: the natural height rounds up to whole grid
            // pitches, and the multiplied pitch is the least line height.
            var pitch = RoundToNextPitch(naturalHeight, grid.LinePitchPoints);
            var lineHeight = Math.Max(multiplier * grid.LinePitchPoints, pitch);
            // The spare pitch space is split evenly above and below the natural box, so the
            // baseline is half the slack plus ascent and gap. Example: pitch 18 and natural height
            // 14 give a baseline of 2 + ascent + gap.
            var groundedBaseline = (lineHeight - naturalHeight) / 2d + ascent + gap;
            var fitHeight = (lineHeight - naturalHeight) / 2d + naturalHeight;
            return new LineBox(lineHeight, groundedBaseline, FitHeight: fitHeight);
        }

        {
            // Auto spacing: the multiplier scales the natural height; when a
            // spacing basis height is given, the extra spacing is taken from
            // that basis instead.
            var basisHeight = spacingBasisHeight ?? metrics.Height;
            var baseHeight = Math.Max(metrics.Height, minHeight);
            var lineHeight = spacingBasisHeight.HasValue
                ? baseHeight + basisHeight * (multiplier - 1d)
                : Math.Max(metrics.Height * multiplier, minHeight + metrics.Height * (multiplier - 1d));
            // The baseline is pulled up by the multiplier only when it is below 1 and no basis or
            // larger minimum height drives the line. Otherwise it stays at ascent + gap.
            var groundedBaseline = !spacingBasisHeight.HasValue && minHeight <= metrics.Height
                ? (ascent + gap) * Math.Min(multiplier, 1d)
                : ascent + gap;
            // The fit height is capped by the line height, so lines with a multiplier below 1
            // report the shrunk box.
            return new LineBox(lineHeight, groundedBaseline, Math.Min(naturalHeight, lineHeight));
        }
    }

    private static double RoundToNextPitch(double height, double pitch)
    {
        // The epsilon keeps floating-point rounding from adding a phantom
        // pitch.
        return Math.Max(1, (int)Math.Ceiling((height - 0.01d) / pitch)) * pitch;
    }

    private static FontMetrics Metrics(RunProperties props, LayoutContext ctx) => ResolveMetrics(props, ctx).Metrics;

    private static (ResolvedFont Resolved, FontMetrics Metrics) ResolveMetrics(RunProperties props, LayoutContext ctx)
    {
        var resolved = ctx.Fonts.Resolve(props.FontFamily, props.Bold, props.Italic);
        var metrics = AdjustLineMetrics(ctx.MetricsFor(resolved.Typeface, props.FontSize), resolved, props);
        return (resolved, metrics);
    }

    private static (RunProperties Effects, ResolvedFont Resolved, FontMetrics Metrics) ResolveVertAlign(
        RunProperties props, LayoutContext ctx)
    {
        var effects = EffectiveRunProps(props);
        var resolved = ctx.Fonts.Resolve(effects.FontFamily, effects.Bold, effects.Italic);
        // The font size comes from the nominal props, not the scaled effects. Only the family and
        // style of the effective props choose the typeface.
        var metrics = AdjustLineMetrics(ctx.MetricsFor(resolved.Typeface, props.FontSize), resolved, effects);
        return (effects, resolved, metrics);
    }

    public static ParagraphLineBreaker CreateBreaker(
        ParagraphModel paragraph, double defaultTabStop, LayoutOptions options, LayoutContext ctx)
    {
        return new ParagraphLineBreaker(paragraph, defaultTabStop, options, ctx);
    }

    public static LineFrame BuildLineFrame(LineLayout line, int lineIndex, double y, LineBox box)
    {
        var bounds = new LayoutRect(line.X, y, line.Width, box.Height);
        var baselineY = y + box.BaselineFromTop;
        var runs = line.Runs.Select((run, i) =>
        {
            double measuredY = y + box.BaselineFromTop - run.Metrics.Ascent;
            double measuredHeight = run.Metrics.Height;
            if (run.Style.VertAlign != VerticalAlignment.Baseline)
            {
                // A super/subscript run's measured box grows by the shift on both sides. Its top
                // moves up by the shift and its height grows by twice the shift, so it covers
                // either direction.
                double shiftPoints = Math.Abs(VerticalShiftPoints(run));
                measuredY -= shiftPoints;
                measuredHeight += 2d * shiftPoints;
            }
            // RunFrame here carries the run index, text, box, style and font plus the
            // justification, level and revision flags of its RunLayout.
            return new RunFrame(i, run.Text, new LayoutRect(run.X, measuredY, run.Width, measuredHeight), run.Style, run.Font)
            {
                SpaceExpansion = run.SpaceExpansion,
                Level = run.Level,
                HasRevision = run.HasRevision,
            };
        }).ToArray();

        // Images and text boxes occupy the line frame's reserved box,
        // positioned by the same vertical rule as image runs (baseline shift).
        var images = line.Images.Select((image, i) =>
        {
            double shift = ImageVerticalShift(box, image);
            // A numbering picture sits on the baseline; other pictures are shifted down from the
            // line top by the baseline rule.
            return new ImageFrame(i,
                new LayoutRect(
                    image.X,
                    image.Image.IsNumberingLabel ? y + box.BaselineFromTop - image.Height : y + shift,
                    image.Width, image.Height),
                image.Image.Image,
                image.Image.Drawing);
        }).ToArray();
        var textBoxes = line.TextBoxes.Select((textBox, i) => new InlineTextBoxFrame(i,
            new LayoutRect(textBox.X, y, textBox.Width, textBox.Height), textBox.TextBox.Content, textBox.TextBox.SourcePath)).ToArray();
        var shapes = line.Shapes.Select((shape, i) => new InlineShapeFrame(i,
            new LayoutRect(shape.X, y, shape.Width, shape.Height), shape.Shape.Content, shape.Shape.SourcePath)).ToArray();
        // A math zone's ink is placed from its fragment: glyph baselines and rule tops are given
        // relative to the zone baseline, which sits on the line baseline.
        var mathZones = line.MathZones.Select((zone, i) => new MathZoneFrame(i,
            new LayoutRect(zone.X, baselineY - zone.Fragment.Ascent, zone.Width, zone.Fragment.Height),
            baselineY,
            zone.Fragment.Glyphs.Select(glyph => new MathGlyphBox(glyph.GlyphId, zone.X + glyph.X, baselineY - glyph.BaselineUp,
                glyph.Advance, glyph.EmPoints, glyph.Color, glyph.Typeface, glyph.AutomaticColor)).ToArray(),
            zone.Fragment.Rules.Select(rule => new MathRuleRect(
                new LayoutRect(zone.X + rule.X, baselineY - rule.TopUp, rule.Width, rule.Height), rule.Color, rule.AutomaticColor)).ToArray())).ToArray();

        return new LineFrame(lineIndex, bounds, baselineY, runs)
        {
            IsWhitespaceOnlySpacer = line.IsWhitespaceOnlySpacer,
            HasExactLineBox = box.IsExact,
            Images = images,
            TextBoxes = textBoxes,
            Shapes = shapes,
            MathZones = mathZones,
            LeaderFills = line.LeaderFills,
            TabDecorations = line.TabDecorations,
            BarRules = line.BarRules
        };
    }

    public static ParagraphFrame CreateParagraphFrame(ParagraphModel paragraph, IReadOnlyList<LineFrame> lines)
    {
        // A note separator paragraph carries its rule on the first line,
        // just above that line's baseline.
        if (paragraph.IsNoteSeparator && lines is { Count: >= 1 })
        {
            var first = lines[0];
            // The rule is 144 points long and 0.5 thick. It starts at the first line's left edge,
            // 2.95 points above its baseline.
            var separator = new NoteSeparatorRule(first.Bounds.X, first.Baseline - 2.95, 144d, 0.5);
            lines = [first with { NoteSeparator = separator }, .. lines.Skip(1)];
        }

        // These Min and Max calls throw on an empty line list, so callers must pass at least one
        // line.
        double left = lines.Min(line => line.Bounds.X);
        double top = lines.Min(line => line.Bounds.Y);
        double right = lines.Max(line => line.Bounds.X + line.Bounds.Width);
        double bottom = lines.Max(line => line.Bounds.Y + line.Bounds.Height);
        return new ParagraphFrame(paragraph, new LayoutRect(left, top, right - left, bottom - top), lines);
    }

    /// <summary>
    /// The vertical offset of an inline image within the line box; numbering
    /// images are not shifted.
    /// </summary>
    private static double ImageVerticalShift(LineBox box, ImageLayout image)
    {
        if (!image.Image.IsNumberingLabel)
        {
            return VerticalShift(box, image.Height + image.Image.EffectExtentTopPoints + image.Image.EffectExtentBottomPoints, image.Image.Style, image.AlignShift);
        }

        return 0d;
    }

    /// <summary>
    /// The distance from the line top to an image's top edge so that the
    /// image, raised by its vertical position and alignment shift, sits on
    /// the baseline.
    /// </summary>
    private static double VerticalShift(LineBox box, double imageHeight, RunProperties? style, double alignShift)
    {
        // Both the raised image height and the result are clamped at zero. An image taller than
        // the baseline depth therefore starts at the line top.
        return Math.Max(0d, box.BaselineFromTop - Math.Max(0d, imageHeight + (style?.VerticalPositionPoints ?? 0d) + alignShift));
    }

    /// <summary>
    /// super/subscript render smaller; the line's measured metrics follow
    /// the rendered size, not the run's nominal size.
    /// </summary>
    private static RunProperties EffectiveRunProps(RunProperties props)
    {
        if (props.VertAlign is VerticalAlignment.Baseline)
        {
            return props;
        }

        return props with { FontSize = VertAlignMetrics.ScaledFontSize(props.FontSize) };
    }

    /// <summary>
    /// Where the run's text sits relative to the line baseline: positive
    /// drops below it (subscript), negative rises above.
    /// </summary>
    private static double VerticalShiftPoints(RunLayout r)
    {
        double alignment = r.Style.VertAlign switch
        {
            VerticalAlignment.Superscript => -VertAlignMetrics.SuperscriptRaisePoints(r.NominalFontSize),
            VerticalAlignment.Subscript => VertAlignMetrics.SubscriptDropPoints(r.NominalFontSize),
            _ => 0d
        };

        // The run's vertical position raises the text, so it is subtracted: a positive position
        // moves the text up.
        return alignment - r.Style.VerticalPositionPoints;
    }

    internal static FontMetrics AdjustLineMetrics(FontMetrics metrics, ResolvedFont metricsFont, RunProperties style)
    {
        // The order matters: East Asian widening first, then vertical shift, then shadow, then
        // border. The shift step reads the already widened ascent, and the border reservation pads
        // the shadowed descent.
        var adjusted = ApplyBorderLineReservation(ApplyShadowLineExtension(EnlargedForVerticalShift(MetricsForEastAsianLine(metrics, metricsFont), style), style), style);
        return adjusted;
    }

    private static FontMetrics MetricsForEastAsianLine(FontMetrics metrics, ResolvedFont metricsFont)
    {
        return !FontClassification.IsEastAsian(metricsFont.Typeface)
            ? metrics
            : WidenForEastAsianLine(metrics);
    }

    /// <summary>
    /// East Asian lines reserve 15% of the ascent + descent both above and
    /// below, and drop the line gap.
    /// </summary>
    private static FontMetrics WidenForEastAsianLine(FontMetrics metrics)
    {
        // Each edge grows by 15% of ascent + descent. Example: ascent 9 and descent 3 give a
        // growth of 1.8, so 10.8 above and 4.8 below, with no line gap.
        var growth = 0.15000000000000002d * (metrics.Ascent + metrics.Descent);
        return metrics with
        {
            Ascent = metrics.Ascent + growth,
            Descent = metrics.Descent + growth,
            LineGap = 0d,
        };
    }

    /// <summary>
    /// A raised run reserves its own room above the line; a lowered run
    /// deepens the line's descent.
    /// </summary>
    private static FontMetrics EnlargedForVerticalShift(FontMetrics metrics, RunProperties style)
    {
        var points = style.VerticalPositionPoints;
        if (points > 0d)
        {
            // The descent shrinks by the raise but never goes below zero.
            return metrics with { Ascent = metrics.Ascent + points, Descent = Math.Max(0d, metrics.Descent - points) };
        }

        if (points < 0d)
        {
            // Lowered past its whole ascent: the line gap is folded into the
            // remaining ascent.
            if ((metrics.Ascent + points) < 0d)
            {
                // Any ascent the shift cannot take out of the ascent is taken from the line gap,
                // and the ascent is never negative. The descent grows by the full lowering.
                return metrics with { Ascent = Math.Max(0d, metrics.Ascent + metrics.LineGap + points), Descent = metrics.Descent - points, LineGap = 0d };
            }

            return metrics with { Ascent = metrics.Ascent + points, Descent = metrics.Descent - points };
        }

        return metrics;
    }

    /// <summary>
    /// A w:shadow run extends the line's descent by its shadow depth.
    /// </summary>
    private static FontMetrics ApplyShadowLineExtension(FontMetrics metrics, RunProperties style)
    {
        if (!(style.ShadowLineDescentPoints > 0d))
        {
            return metrics;
        }

        return metrics with { Descent = metrics.Descent + style.ShadowLineDescentPoints };
    }

    private static FontMetrics ApplyBorderLineReservation(FontMetrics metrics, RunProperties style)
    {
        if (!(style.BorderLineReservationPoints > 0d))
        {
            return metrics;
        }

        return metrics with
        {
            Ascent = metrics.Ascent + style.BorderLineReservationPoints,
            Descent = metrics.Descent + style.BorderLineReservationPoints,
        };
    }

    internal readonly record struct LineBox(double Height, double BaselineFromTop, double FitHeight = 0d)
    {
        public bool IsExact { get; init; }
    }

    internal sealed partial record LineLayout(double X, double Width, IReadOnlyList<RunLayout> Runs, FontMetrics Metrics)
    {
        public IEnumerable<(int, int)> FootnoteRefs =>
            Runs.Where(run => run.FootnoteRef.HasValue).Select(run => run.FootnoteRef!.Value);

        public IReadOnlyList<PlacedFloat> Floats { get; init; } = Array.Empty<PlacedFloat>();

        public IReadOnlyList<ImageLayout> Images { get; init; } = Array.Empty<ImageLayout>();

        public IReadOnlyList<TextBoxLayout> TextBoxes { get; init; } = Array.Empty<TextBoxLayout>();

        public IReadOnlyList<ShapeLayout> Shapes { get; init; } = Array.Empty<ShapeLayout>();

        public IReadOnlyList<MathZoneLayout> MathZones { get; init; } = Array.Empty<MathZoneLayout>();

        public IReadOnlyList<LeaderFill> LeaderFills { get; init; } = Array.Empty<LeaderFill>();

        public IReadOnlyList<TabDecorationFill> TabDecorations { get; init; } = Array.Empty<TabDecorationFill>();

        public IReadOnlyList<double> BarRules { get; init; } = Array.Empty<double>();

        public double MinHeight { get; init; }

        public double? SpacingBasisHeight { get; init; }
    }
}
