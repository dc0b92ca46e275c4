namespace Lornetec.Docx.Layout.Engine;

using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Layout.Model;

/// <summary>
/// Constructs the inner flow frames of text-box-like anchored content: flow anchors,
/// inline text boxes, and shapes.
/// </summary>
internal static class TextBoxFrameBuilder
{
    /// <summary>
    /// Builds the flow frames inside a text-box-like flow anchor, given the frame chosen
    /// by float placement. Group content is scaled from its authored extent to the placed
    /// frame. A non-wrapping text box is first measured at its inner origin and, when its
    /// story writes ink, re-widthed around that ink plus its insets before the story is
    /// flowed into it.
    /// </summary>
    public static FloatingObjectFrame Build(FloatingObjectFrame frame, PageFieldContext fields, IBlockFlow flow, LayoutOptions options, LayoutContext ctx)
    {
        double scaleX;
        double scaleY;
        if (frame.Source.Content is AnchoredGroupContent)
        {
            (scaleX, scaleY) = FromGroupScale(
                frame.Bounds, frame.Source.WidthPoints, frame.Source.HeightPoints);
        }
        else
        {
            scaleX = 1;
            scaleY = 1;
        }

        NoWrapMeasure? noWrap = null;
        if (frame.Source.Content is AnchoredTextBoxContent box && !box.WrapText)
        {
            // The box is measured at the current bounds, before widening, so that the ink extent
            // is taken at the same inner origin used by FlowTextBox.
            var measure = Measure(box, frame.Bounds, fields, flow, options, ctx);
            if (measure.HasInk)
            {
                // The new width is the ink plus the insets on both sides and the stroke on both
                // sides, so the inner flow width matches the ink exactly.
                frame = WithBoxWidth(
                    frame,
                    measure.InkWidth + box.Insets.Left + box.Insets.Right + (2 * box.StrokeInsetPoints));
                // The measurement is passed on only when it found ink. Otherwise FlowTextBox
                // measures again on its own and falls back to the wide flow.
                noWrap = measure;
            }
        }

        var (innerFrames, groupChildren, autofitHeight) =
            FlowContent(frame.Source.Content, frame.Bounds, scaleX, scaleY,
                frame.Source.AutoFitHeight, frame.Source.SourcePath, fields, flow, options, ctx, noWrap);
        var updated = frame with { Children = innerFrames, GroupChildren = groupChildren };
        // Autofit changes only the height. The top edge stays where float placement put it.
        return autofitHeight is { } height ? WithHeight(updated, height) : updated;
    }

    /// <summary>
    /// Grows an autofit box frame's height to the measured content height, keeping its
    /// top edge fixed and growing the occupied bounds below so vertical re-placement
    /// treats the box as the height it then actually renders.
    /// </summary>
    private static FloatingObjectFrame WithHeight(FloatingObjectFrame frame, double height)
    {
        // The wrap bounds grow by the same delta rather than being set to the height, which keeps
        // any wrap distance already around the box.
        var delta = height - frame.Bounds.Height;
        return frame with
        {
            Bounds = frame.Bounds with { Height = height },
            WrapBounds = frame.WrapBounds with { Height = frame.WrapBounds.Height + delta },
        };
    }

    /// <summary>
    /// Re-widths a text box to the given width: the frame keeps its authored anchor
    /// alignment (left/center/right) and grows in place, and the occupied bounds grow with
    /// it so placement treats the box as the extent it then actually renders. The
    /// <c>outside</c> alignment keeps the right edge fixed like right alignment.
    /// </summary>
    private static FloatingObjectFrame WithBoxWidth(FloatingObjectFrame frame, double width)
    {
        var scale = width - frame.Bounds.Width;
        // Differences of a hundredth of a point or less leave the frame untouched, so rounding
        // does not shift the box.
        if (Math.Abs(scale) <= 0.01)
        {
            return frame;
        }

        // Example: widening a centered box from 100 to 140 moves X left by 20. A right or outside
        // aligned box moves left by 40, which keeps its right edge fixed.
        var left = frame.Source.Horizontal.Alignment switch
        {
            FloatingAlignment.Center => frame.Bounds.X - (scale / 2),
            FloatingAlignment.Right or FloatingAlignment.Outside => frame.Bounds.X - scale,
            _ => frame.Bounds.X,
        };
        var dx = left - frame.Bounds.X;
        return frame with
        {
            Bounds = frame.Bounds with { X = left, Width = width },
            WrapBounds = frame.WrapBounds with
            {
                X = frame.WrapBounds.X + dx,
                Width = frame.WrapBounds.Width + scale,
            },
        };
    }

    /// <summary>
    /// Measures a non-wrapping (<c>wsp/@wrap="none"</c>) box's story, with fields
    /// substituted, flowed at the box's inner origin.
    /// </summary>
    private static NoWrapMeasure Measure(AnchoredTextBoxContent box, LayoutRect frame, PageFieldContext fields, IBlockFlow flow, LayoutOptions options, LayoutContext ctx)
    {
        var stroke = box.StrokeInsetPoints;
        var innerLeft = frame.X + box.Insets.Left + stroke;
        var innerTop = frame.Y + box.Insets.Top + stroke;
        return FlowForMeasurement(
            FieldSubstitution.SubstituteFields(box.Blocks, fields), innerLeft, innerTop, flow, options, ctx);
    }

    /// <summary>
    /// Flows a start-aligned copy of the story at the given inner origin and a
    /// one-million-point width, in a throwaway float scope and a scratch context, and
    /// returns its ink extent and flowed height.
    /// </summary>
    private static NoWrapMeasure FlowForMeasurement(IReadOnlyList<DocumentBlock> blocks, double innerLeft, double innerTop, IBlockFlow flow, LayoutOptions options, LayoutContext ctx)
    {
        // The measurement flow gets its own float scope and a scratch context, so nothing from
        // this pass reaches the page or the real context.
        using var measureFloatScope = ctx.PushCellFloatPage(null);
        var scratch = ctx.CreateScratch();
        var (frames, height) = flow.Flow(
            JustifiedCopyOf(blocks), innerLeft, 1e6, innerTop, ctx.Document.DefaultTabStop, options, scratch);
        var ink = InkExtentOf(frames);
        return new NoWrapMeasure(innerLeft, ink.MinLeft, ink.MaxRight, height);
    }

    /// <summary>
    /// Returns <paramref name="blocks"/> with every paragraph that is not start aligned reset
    /// to start alignment: an aligned paragraph positions its inlines against the width it
    /// wraps to, and a copy flowed at the one-million-point measurement width would push
    /// visible ink to x≈10⁶. Input without such paragraphs is returned as is.
    /// </summary>
    private static IReadOnlyList<DocumentBlock> JustifiedCopyOf(IReadOnlyList<DocumentBlock> blocks)
    {
        // The input list is returned unchanged when every paragraph is already start aligned.
        if (!blocks.Any(static block => block is ParagraphModel
        {
            Properties.Alignment: not TextAlignment.Start,
        }))
        {
            return blocks;
        }

        var copy = new List<DocumentBlock>();
        copy.AddRange(blocks.Select(static block => block is ParagraphModel
        {
            Properties: { Alignment: not TextAlignment.Start } properties,
        } paragraph
            ? paragraph with
            {
                Properties = properties with { Alignment = TextAlignment.Start },
            }
            : block));

        IReadOnlyList<DocumentBlock> result = [.. copy];
        return result;
    }

    /// <summary>
    /// The share of the ink overflow by which the flow start is pulled left, taken from the
    /// first paragraph: 1 for an inner-right aligned paragraph (<c>jc="end"</c>, or
    /// start/justify under <c>bidi</c>), 0.5 for a centered one, 0 otherwise.
    /// </summary>
    private static double InnerRightGap(IReadOnlyList<DocumentBlock> blocks)
    {
        var paragraph = blocks.OfType<ParagraphModel>().FirstOrDefault();
        var properties = paragraph?.Properties;
        if (properties is null)
        {
            return 0;
        }

        // Under bidi, start and justify lay the text out from the right edge, so they count as
        // inner-right. Without bidi, only end does.
        var innerRight = properties.Bidi
            ? properties.Alignment is TextAlignment.Start or TextAlignment.Justify
            : properties.Alignment is TextAlignment.End;
        return innerRight ? 1 : properties.Alignment is TextAlignment.Center ? 0.5 : 0;
    }

    /// <summary>
    /// The ink extent of flowed frames: the line ink of paragraphs, and the bounds of any
    /// other frame with a positive width.
    /// </summary>
    private static InkExtent InkExtentOf(IReadOnlyList<BlockFrame> frames) =>
        frames.Aggregate(InkExtent.Empty, static (total, frame) =>
            frame is ParagraphFrame paragraph
                ? total.Union(LineInkExtent.OfParagraph(paragraph))
                : frame.Bounds.Width > 0
                    ? total.Including(frame.Bounds)
                    : total);

    /// <summary>
    /// Builds inner frames for a text box (flows its story) or a group (maps each child's
    /// content-space frame into page space by the scale and recurses).
    /// </summary>
    private static (IReadOnlyList<BlockFrame> InnerFrames, IReadOnlyList<GroupChildFrame> GroupChildren, double? AutofitHeight)
        FlowContent(AnchoredObjectContent content, LayoutRect bounds, double scaleX, double scaleY,
            bool autoFit, string sourcePath, PageFieldContext fields, IBlockFlow flow,
            LayoutOptions options, LayoutContext ctx, NoWrapMeasure? noWrap = null)
    {
        switch (content)
        {
            case AnchoredTextBoxContent box:
                return WithoutGroupChildren(FlowTextBox(
                    box, bounds, autoFit, sourcePath, fields, flow, options, ctx, noWrap));

            case AnchoredGroupContent group:
                return (Array.Empty<BlockFrame>(),
                    FlowGroupChildren(group, bounds, scaleX, scaleY, sourcePath, fields, flow, options, ctx),
                    null);

            default:
                return (Array.Empty<BlockFrame>(), Array.Empty<GroupChildFrame>(), null);
        }
    }

    private static (IReadOnlyList<BlockFrame> InnerFrames, IReadOnlyList<GroupChildFrame> GroupChildren, double? AutofitHeight)
        WithoutGroupChildren((IReadOnlyList<BlockFrame> InnerFrames, double? AutofitHeight) built) =>
        (built.InnerFrames, Array.Empty<GroupChildFrame>(), built.AutofitHeight);

    /// <summary>
    /// The scale from a group's authored extent to its placed frame, per axis; unity where
    /// the authored extent is not positive.
    /// </summary>
    private static (double ScaleX, double ScaleY) FromGroupScale(LayoutRect bounds, double widthPoints, double heightPoints) =>
        (widthPoints > 0 ? bounds.Width / widthPoints : 1, heightPoints > 0 ? bounds.Height / heightPoints : 1);

    private static IReadOnlyList<GroupChildFrame> FlowGroupChildren(AnchoredGroupContent group, LayoutRect bounds, double scaleX, double scaleY, string sourcePath, PageFieldContext fields, IBlockFlow flow, LayoutOptions options, LayoutContext ctx)
    {
        if (group.Children.Count == 0)
        {
            return Array.Empty<GroupChildFrame>();
        }

        var groupChildren = new List<GroupChildFrame>(group.Children.Count);
        foreach (var child in group.Children)
        {
            // Child frames are in the group's authored space and are scaled per axis into page
            // space. The same scale is passed down to nested groups unchanged.
            var childBounds = new LayoutRect(
                bounds.X + (child.Frame.X * scaleX),
                bounds.Y + (child.Frame.Y * scaleY),
                child.Frame.Width * scaleX,
                child.Frame.Height * scaleY);
            var (inner, innerGroup, _) = FlowContent(
                child.Content, childBounds, scaleX, scaleY, autoFit: false, sourcePath, fields, flow, options, ctx);
            groupChildren.Add(new GroupChildFrame(child.Content, childBounds)
            {
                Children = inner,
                GroupChildren = innerGroup,
            });
        }

        return groupChildren;
    }

    /// <summary>
    /// Flows an un-placed inline text box's story inside its <c>ContentBounds</c>
    /// and returns the flow frames as a new frame record.
    /// </summary>
    public static InlineTextBoxFrame Build(InlineTextBoxFrame frame, PageFieldContext fields, IBlockFlow flow, LayoutOptions options, LayoutContext ctx)
    {
        var (innerFrames, _) = FlowTextBox(
            frame.Content, frame.ContentBounds, autoFit: false,
            frame.SourcePath, fields, flow, options, ctx);
        return frame with { Children = innerFrames };
    }

    /// <summary>
    /// The measured story height of an un-placed inline text box with autofit, against a
    /// provisional frame at the box's authored size. Measured in a scratch context.
    /// </summary>
    internal static double MeasureInlineAutoFitHeight(InlineTextBoxModel textBox, LayoutContext ctx)
    {
        var height = FlowTextBox(
                textBox.Content,
                new LayoutRect(0, 0, textBox.WidthPoints, textBox.HeightPoints),
                autoFit: true,
                textBox.SourcePath,
                new PageFieldContext(1, 1),
                new BlockFlow(),
                LayoutOptions.Default,
                ctx.CreateScratch())
            .AutofitHeight;
        // Without autofit the result is null, so the authored height is returned.
        return height ?? textBox.HeightPoints;
    }

    /// <summary>
    /// Flows un-placed inline shape content at unity scale; group children recurse through
    /// <see cref="FlowContent"/>.
    /// </summary>
    public static InlineShapeFrame Build(InlineShapeFrame frame, PageFieldContext fields, IBlockFlow flow, LayoutOptions options, LayoutContext ctx)
    {
        var (innerFrames, groupChildren, _) = FlowContent(
            frame.Content, frame.ContentBounds, scaleX: 1, scaleY: 1,
            autoFit: false, frame.SourcePath, fields, flow, options, ctx);
        return frame with { Children = innerFrames, GroupChildren = groupChildren };
    }

    private static (IReadOnlyList<BlockFrame> InnerFrames, double? AutofitHeight) FlowTextBox(AnchoredTextBoxContent box, LayoutRect bounds, bool autoFit, string sourcePath, PageFieldContext fields, IBlockFlow flow, LayoutOptions options, LayoutContext ctx, NoWrapMeasure? noWrap = null)
    {
        ReportDroppedFloatingAnchors(box.Blocks, ctx, sourcePath);

        // The story is flowed in its own empty float scope, so the page's floats do not narrow the
        // lines inside the box.
        using var storyFloatScope = ctx.PushCellFloatPage(null);

        var stroke = box.StrokeInsetPoints;
        var left = bounds.X + box.Insets.Left + stroke;
        var top = bounds.Y + box.Insets.Top + stroke;
        // The flow width is clamped at zero, so insets and stroke larger than the box never give a
        // negative width.
        var flowWidth = Math.Max(
            0,
            bounds.Width - box.Insets.Left - box.Insets.Right - (2 * stroke));
        var flowHeight = Math.Max(
            0,
            bounds.Height - box.Insets.Top - box.Insets.Bottom - (2 * stroke));
        var substituted = FieldSubstitution.SubstituteFields(box.Blocks, fields);
        var flowLeft = left;
        double? noWrapHeight = null;
        double inkWidth;
        if (box.WrapText)
        {
            inkWidth = flowWidth;
        }
        else
        {
            var measured = noWrap ?? FlowForMeasurement(substituted, left, top, flow, options, ctx);
            // The measurement is only trusted when ink starts inside the inner width; ink that
            // begins past it means the story does not fit a start-aligned line, so the flow keeps
            // the one-million-point width instead.
            if (measured.HasInk && measured.LeftOffset <= flowWidth)
            {
                // Widen the flow by the ink that reaches past the inner width and pull the
                // start position in by the paragraph alignment's share of that overflow.
                var inkOverflow = Math.Max(0, measured.RightReach + 0.5 - flowWidth);
                inkWidth = flowWidth + inkOverflow;
                flowLeft = left - (inkOverflow * InnerRightGap(substituted));
            }
            else
            {
                inkWidth = 1e6;
            }

            noWrapHeight = measured.Height;
        }

        // A non-wrapping box reuses the measured height, so the story is flowed only once more,
        // for real. A wrapping box is flowed first in a scratch context so that the sizing pass
        // adds nothing to the live context.
        var advance = noWrapHeight
            ?? flow.Flow(substituted, flowLeft, inkWidth, top, ctx.Document.DefaultTabStop, options, ctx.CreateScratch()).Item2;
        double? measuredHeight = null;
        if (autoFit)
        {
            // Natural height: the story's unclamped advance plus the insets and stroke.
            measuredHeight = advance + box.Insets.Top + box.Insets.Bottom + (2 * stroke);
            // Autofit makes the available height equal the advance, so the overflow check below
            // never fires and the anchor slack is zero.
            flowHeight = advance;
        }

        var storyTop = top;
        // The 0.01 tolerance stops rounding in the flowed height from reporting overflow for a
        // story that fits. Vertical anchoring applies only when the story fits, so overflowing
        // content always stays top-aligned.
        if (advance > flowHeight + 0.01)
        {
            ctx.Diagnostics.Add(new Diagnostic(
                "floating-textbox-overflow-clipped",
                DiagnosticSeverity.Info,
                "Text-box story content exceeds the frame and is clipped at render time.",
                sourcePath));
        }
        else if (box.VerticalAnchor != TextBoxVerticalAnchor.Top)
        {
            var slack = flowHeight - advance;
            // Bottom anchoring moves the story down by all of the slack and center by half.
            // Example: 100 available and 60 used give an offset of 40 or 20.
            var offset = box.VerticalAnchor == TextBoxVerticalAnchor.Center ? slack / 2 : slack;
            storyTop = top + offset;
        }

        // The final flow runs with a null float sink, so floats met in the story are not handed to
        // the page. They are reported separately, at the start of this method.
        using var storyScope = ctx.PushFloatSink(null);
        var (innerFrames, _) = flow.Flow(substituted, flowLeft, inkWidth, storyTop, ctx.Document.DefaultTabStop, options, ctx);
        return (innerFrames, measuredHeight);
    }

    /// <summary>
    /// Reports every floating object anchored inside the story, including inside nested
    /// table cells, as skipped.
    /// </summary>
    private static void ReportDroppedFloatingAnchors(IReadOnlyList<DocumentBlock> blocks, LayoutContext ctx, string sourcePath)
    {
        foreach (var block in blocks)
        {
            switch (block)
            {
                case ParagraphModel paragraph:
                    foreach (var anchor in paragraph.Inlines.OfType<FloatingAnchor>())
                    {
                        ctx.Diagnostics.Add(new Diagnostic(
                            "floating-object-in-textbox-skipped",
                            DiagnosticSeverity.Warning,
                            "Floating object anchored inside a text box is not supported in this phase and was skipped.",
                            anchor.SourcePath.Length > 0
                                ? anchor.SourcePath
                                : paragraph.SourcePath.Length > 0 ? paragraph.SourcePath : sourcePath));
                    }

                    break;

                case TableModel table:
                    foreach (var nested in table.Rows.SelectMany(static row => row.Cells).SelectMany(static cell => cell.Blocks))
                    {
                        // Each nested cell block is visited on its own, so tables nested at any
                        // depth are searched too.
                        ReportDroppedFloatingAnchors([nested], ctx, sourcePath);
                    }

                    break;
            }
        }
    }

    /// <summary>
    /// The no-wrap measurement of a story: the inner left edge it was flowed at, the
    /// horizontal extent of its ink, and its flowed height.
    /// </summary>
    private readonly record struct NoWrapMeasure(double InnerLeft, double MinLeft, double MaxRight, double Height)
    {
        /// <summary>
        /// With no ink the extent is empty, and MaxRight is not greater than MinLeft.
        /// </summary>
        internal bool HasInk => MaxRight > MinLeft;

        internal double InkWidth => MaxRight - MinLeft;

        internal double LeftOffset => MinLeft - InnerLeft;

        internal double RightReach => MaxRight - InnerLeft;
    }
}
