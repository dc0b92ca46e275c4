/*
 * Holds geometry helpers for RectangleF values and shape positions: union, offset, translation,
 * scaling, growing, overlap tests, area and distance. All of them are pure and return new values,
 * except the two IShape methods, which only read the shapes.
 */
using Aspose.Slides;
using Lornetec.Utilities.NetStandard.Extensions;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Lornetec.Pptx.Redline.Extensions {
  internal static class LayoutExtensions {

    /// <summary>
    /// Needs at least one rectangle, because LINQ Min over an empty sequence throws. For
    /// (0,0,10,10) and (5,5,10,10), the edges 0, 0, 15 and 15 give (0,0,15,15).
    /// </summary>
    public static RectangleF BoundingRect(this IEnumerable<RectangleF> rectangles) {
      var rects = rectangles.AsList();
      float left = rects.Min(r => r.X);
      float top = rects.Min(r => r.Y);
      float right = rects.Max(r => r.X + r.Width);
      float bottom = rects.Max(r => r.Y + r.Height);
      return new RectangleF(left, top, right - left, bottom - top);
    }

    /// <summary>
    /// Gives the move that carries rect's top-left corner onto other's. From (2,3) to (5,1) the
    /// result is (3,-2).
    /// </summary>
    public static (float dx, float dy) OffsetFrom(this RectangleF rect, RectangleF other) {
      float dx = other.X - rect.X;
      float dy = other.Y - rect.Y;
      return (dx, dy);
    }

    public static RectangleF Translate(this RectangleF rect, float x, float y) {
      var res = rect;
      res.X += x;
      res.Y += y;
      return res;
    }

    /// <summary>
    /// Position is scaled along with size, so the rectangle scales about the origin and not about
    /// its own corner.
    /// </summary>
    public static RectangleF Scale(this RectangleF rect, float hFactor, float vFactor) {
      return new RectangleF(rect.X * hFactor, rect.Y * vFactor, rect.Width * hFactor, rect.Height * vFactor);
    }

    /// <summary>
    /// Pushes every side out by delta, so (0,0,10,10) with 1 becomes (-1,-1,12,12). A negative
    /// delta shrinks the rectangle.
    /// </summary>
    public static RectangleF Expand(this RectangleF rect, float delta) {
      return new RectangleF(rect.X - delta, rect.Y - delta, rect.Width + 2 * delta, rect.Height + 2 * delta);
    }

    /// <summary>
    /// The comparisons are strict, so rectangles that only touch at an edge do not count as
    /// overlapping.
    /// </summary>
    public static bool Intersects(this RectangleF rect, RectangleF other) {
      return rect.IntersectsVertically(other) && rect.IntersectsHorizontally(other);
    }

    /// <summary>
    /// This compares the Y ranges of the two rectangles.
    /// </summary>
    public static bool IntersectsHorizontally(this RectangleF rect, RectangleF other) {
      return rect.Y < other.Y + other.Height && other.Y < rect.Y + rect.Height;
    }

    /// <summary>
    /// This compares the X ranges of the two rectangles.
    /// </summary>
    public static bool IntersectsVertically(this RectangleF rect, RectangleF other) {
      return rect.X < other.X + other.Width && other.X < rect.X + rect.Width;
    }

    public static float GetArea(this RectangleF rectangle) {
      return rectangle.Width * rectangle.Height;
    }

    /// <summary>
    /// Measures between the top-left corners (X, Y), not the centres, so two shapes of different
    /// sizes that share a centre can be far apart.
    /// </summary>
    public static float GetDistanceFrom(this IShape shape, IShape other) {
      return (float)Math.Sqrt(Math.Pow(other.X - shape.X, 2) + Math.Pow(other.Y - shape.Y, 2));
    }
  }
}
