/*
 * Flattens a group shape onto its slide. Each child is cloned into the slide's shape collection at
 * a z-position worked out from the group's, and the group is removed afterwards. Nested groups go
 * through the same method recursively. Each clone keeps the child's position, size, rotation and
 * flips, and text that auto-resizes its shape is switched off so the clone keeps its size.
 */
using Aspose.Slides;

using System.Linq;

namespace Lornetec.Pptx.Redline.Extensions {
  internal static class GroupShapeExtensions {
    public static void Ungroup(this IGroupShape group) {
      var collection = group.Slide.Shapes;
      foreach (var shape in group.Shapes) {
        if (shape is IGroupShape nestedGroup) {
          Ungroup(nestedGroup);
        } else {
          // Clamped because the sum can pass the end of the collection; a group at 3 with a child
          // at 2 in five shapes gives min(5, 4) = 4.
          var z = System.Math.Min(group.ZOrderPosition + shape.ZOrderPosition, collection.Count - 1);
          var newShape = collection.InsertClone(z, shape, shape.X, shape.Y, shape.Width, shape.Height);
          DisableAutofitForClonedText(newShape);
          // Rotation is set before the frame is rebuilt, so the new frame reads the copied
          // rotation while taking FlipH and FlipV from the child's frame.
          newShape.Rotation = shape.Rotation;
          var frame = shape.Frame;
          newShape.Frame = new ShapeFrame(
            newShape.Frame.X,
            newShape.Frame.Y,
            newShape.Frame.Width,
            newShape.Frame.Height,
            frame.FlipH,
            frame.FlipV,
            newShape.Frame.Rotation);
        }
      }

      // Removal comes last so the group's z-position is still valid while its children are
      // inserted.
      collection.Remove(group);
    }

    private static void DisableAutofitForClonedText(IShape shape) {
      if (shape is IAutoShape autoShape) {
        var textFrame = autoShape.TextFrame;
        if (textFrame is not null && textFrame.Text is not null) {
          var format = textFrame.TextFrameFormat;
          // Shape autofit would resize the clone to its text; Normal leaves the size given to
          // InsertClone unchanged.
          if (format is not null && format.AutofitType == TextAutofitType.Shape) {
            autoShape.TextFrame.TextFrameFormat.AutofitType = TextAutofitType.Normal;
          }
        }
      }
    }
  }
}
