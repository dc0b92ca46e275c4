/*
 * Converts an Aspose shape's frame into a Rectangle, either as stored or rotated about its centre.
 * It also changes a shape's position or size by assigning a whole new ShapeFrame that carries over
 * the current FlipH, FlipV and Rotation. The X and Y setters route through the general setter with
 * the other values left as they are.
 */
using Lornetec.PDF.Common.Primitives;

using System;

namespace Lornetec.Pptx.Redline.Extensions {
  public static class ShapeExtensions {
    public static Rectangle UnrotatedRectangle(this global::Aspose.Slides.IShape shape) =>
      Rectangle.FromCornerAndWidthHeight(shape.X, shape.Y, shape.Width, shape.Height);
    /// <summary>
    /// The rectangle is moved so its centre sits at the origin, rotated, and moved back, so the
    /// turn happens about the centre. Rotation is in degrees and becomes radians here, so 90 gives
    /// π/2.
    /// </summary>
    public static Rectangle BoundingBox(this global::Aspose.Slides.IShape shape) {
      var rect = shape.UnrotatedRectangle();
      var c = rect.Center;
      rect = rect.TranslateBy(Point.Zero - c);
      rect = AffineTransform.RotationBy(shape.Rotation * Math.PI / 180) * rect;
      rect = rect.TranslateBy(c - Point.Zero);

      return rect;
    }

    /// <summary>
    /// The frame is replaced as a whole, and copying the flips and rotation from the old frame
    /// keeps them from being reset.
    /// </summary>
    public static void SetGeometryPreservingFlip(this global::Aspose.Slides.IShape shape, float x, float y, float width, float height) {
      var originalFrame = shape.Frame;
      shape.Frame = new global::Aspose.Slides.ShapeFrame(
        x,
        y,
        width,
        height,
        originalFrame.FlipH,
        originalFrame.FlipV,
        originalFrame.Rotation);
    }

    public static void SetXPreservingFlip(this global::Aspose.Slides.IShape shape, float x) {
      shape.SetGeometryPreservingFlip(x, shape.Y, shape.Width, shape.Height);
    }

    public static void SetYPreservingFlip(this global::Aspose.Slides.IShape shape, float y) {
      shape.SetGeometryPreservingFlip(shape.X, y, shape.Width, shape.Height);
    }
  }
}
