using Aspose.Slides;
using PtPoint = Lornetec.Docx.ChangeList.Models.Primitives.Point;
using PtRectangle = Lornetec.Docx.ChangeList.Models.Primitives.Rectangle;

namespace Lornetec.Pptx.ChangeList.Events;

/// <summary>
/// Offsets for the change-list primitives: adding a point moves a point or both corners of a
/// rectangle by that amount, subtracting moves them back (used to keep a rectangle relative to an
/// anchor shape and to place it again).
/// </summary>
internal static class PrimitiveOperators
{
    extension(PtPoint)
    {
        public static PtPoint operator +(PtPoint p, PtPoint offset) => new(p.X + offset.X, p.Y + offset.Y);

        public static PtPoint operator -(PtPoint p, PtPoint offset) => new(p.X - offset.X, p.Y - offset.Y);
    }

    extension(PtRectangle)
    {
        public static PtRectangle operator +(PtRectangle r, PtPoint offset) => new(r.TopLeft + offset, r.BottomRight + offset);

        public static PtRectangle operator -(PtRectangle r, PtPoint offset) => new(r.TopLeft - offset, r.BottomRight - offset);
    }

    /// <summary>The zero-based index of the slide (see <see cref="SlideId.From"/>).</summary>
    public static SlideId GetSlideId(this ISlide slide) => SlideId.From(slide);
}
