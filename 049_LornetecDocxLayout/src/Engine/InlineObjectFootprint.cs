using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// The line footprint of an inline object: a rotated inline shape's own-clockwise turn carries its
/// bounds into the layout-rotated frame, so its natural extent widens (an 18pt circle turned 5° is
/// 18.15pt tall).
/// </summary>
internal static class InlineObjectFootprint
{
    /// <summary>
    /// The rotated footprint of a picture inline: VML pictures always carry their turn into the
    /// footprint, DrawingML pictures only when the compatibility setting asks for it.
    /// </summary>
    public static (double Width, double Height) Of(ImageRunModel image, LayoutContext ctx) =>
        RotatedInlineExtent.Footprint(image.WidthPoints, image.HeightPoints, image.Drawing.RotationDegrees,
            Rotates(image.Vocabulary, ctx));

    /// <summary>The rotated footprint of an inline text box, over its content height.</summary>
    public static (double Width, double Height) Of(InlineTextBoxModel textBox, LayoutContext ctx) =>
        RotatedInlineExtent.Footprint(textBox.WidthPoints, ContentHeight(textBox, ctx),
            RotatedInlineExtent.RotationOf(textBox.Content), Rotates(textBox.Vocabulary, ctx));

    /// <summary>The inline text box's authored height, or — for an AutoFitHeight box — its
    /// auto-fit text measure.</summary>
    public static double ContentHeight(InlineTextBoxModel textBox, LayoutContext ctx) =>
        textBox.AutoFitHeight
            ? ctx.InlineTextBoxFitHeight(textBox, box => TextBoxFrameBuilder.MeasureInlineAutoFitHeight(box, ctx))
            : textBox.HeightPoints;

    /// <summary>The rotated footprint of an inline vector group, over its authored extent.</summary>
    public static (double Width, double Height) Of(InlineShapeModel shape, LayoutContext ctx) =>
        RotatedInlineExtent.Footprint(shape.WidthPoints, shape.HeightPoints,
            RotatedInlineExtent.RotationOf(shape.Content), Rotates(shape.Vocabulary, ctx));

    /// <summary>
    /// The frame rect a rotated inline object's content renders into: centered over its footprint,
    /// since the widened rotated bounds exceed the authored extent.
    /// </summary>
    public static LayoutRect ContentRect(LayoutRect footprint, double contentWidth, double contentHeight) => new(
        footprint.X + (footprint.Width - contentWidth) / 2,
        footprint.Y + (footprint.Height - contentHeight) / 2,
        contentWidth, contentHeight);

    /// <summary>
    /// VML carries its own-clockwise turn into the footprint unconditionally; DrawingML only when the
    /// compatibility setting swaps rotated inline extents.
    /// </summary>
    private static bool Rotates(DrawingVocabulary vocabulary, LayoutContext ctx) =>
        vocabulary == DrawingVocabulary.Vml || ctx.Compatibility.RotatedInlineObjectSwapsExtent;
}
