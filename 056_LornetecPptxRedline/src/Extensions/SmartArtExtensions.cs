/*
 * Replaces a SmartArt object with separate auto shapes, one per distinct node shape, copying text,
 * formatting and adjustments to each before removing the SmartArt from its slide. Nothing happens
 * unless every node shape is a rectangle or has no text.
 */
using Aspose.Slides;
using Aspose.Slides.SmartArt;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Pptx.Redline.Extensions;

internal static class SmartArtExtensions
{
    public static void ToAutoShapes(this ISmartArt smartArt)
    {
        smartArt.MakeIndependent();
    }

    private static void MakeIndependent(this ISmartArt sa)
    {
        // A null text frame counts as empty, so such shapes pass this check.
        if (!sa.AllNodes.All(n =>
                n.Shapes.All(s =>
                    s.ShapeType == ShapeType.Rectangle
                    || (s.TextFrame?.Text.IsNullOrEmpty() ?? true))))
        {
            return;
        }

        var shapes = sa.Slide.Shapes;

        foreach (var shape in sa.AllNodes
                     .SelectMany(n => n.Shapes)
                     .Distinct()
                     .ToList())
        {
            // Clamped to the last index, e.g. SmartArt at 3 plus shape at 2 with 4 slide shapes
            // gives 3.
            var zOrder = Math.Min(
                sa.ZOrderPosition + shape.ZOrderPosition, shapes.Count - 1);

            var autoShape = shapes.InsertAutoShape(zOrder,
                shape.ShapeType, shape.X, shape.Y,
                shape.Width, shape.Height);

            CopyShapeProperties(shape, autoShape);
        }

        // Removal comes after the loop because each iteration reads the SmartArt's z-order
        // position.
        shapes.Remove(sa);
    }

    private static void CopyShapeProperties(ISmartArtShape source, IAutoShape dest)
    {
        var text = source.TextFrame?.Text;

        if (!text.IsNullOrEmpty())
        {
            dest.TextFrame.Text = text;
            source.TextFrame.TextFrameFormat.CopyProperties(dest.TextFrame.TextFrameFormat);
        }

        source.EffectFormat.CopyProperties(dest.EffectFormat);
        source.FillFormat.CopyProperties(dest.FillFormat);
        source.LineFormat.CopyProperties(dest.LineFormat);

        // The destination was created with the source's shape type, so adjustments are copied
        // index for index.
        for (var i = 0; i < source.Adjustments.Count; i++)
        {
            dest.Adjustments[i].RawValue = source.Adjustments[i].RawValue;
            dest.Adjustments[i].AngleValue = source.Adjustments[i].AngleValue;
        }
    }
}
