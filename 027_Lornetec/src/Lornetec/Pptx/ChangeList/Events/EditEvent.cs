using System;
using Lornetec.Docx.ChangeList.Models.Primitives;
using Aspose.Slides;

namespace Lornetec.Pptx.ChangeList.Events;

/// <summary>
/// Events contain information corresponding to changes made to a document.
/// </summary>
public abstract record EditEvent
{
    /// <inheritdoc cref="ListLib.Diff.Rev"/>
    public enum Revision
    {
        /// <summary>
        /// Contents present in both old and new.
        /// </summary>
        Match,

        /// <summary>
        /// Contents in new, but not old.
        /// </summary>
        Insert,

        /// <summary>
        /// Contents present in old, but removed from new.
        /// </summary>
        Delete,

        /// <summary>
        /// Contents present in old and new, but changed into a new document.
        /// </summary>
        Replacement,

        /// <summary>
        /// Contents present in old but both removed from their original location and added into a new location in new.
        /// </summary>
        MoveFrom,

        /// <summary>
        /// Contents present in new but both removed from their original location in old and added into a new location in new.
        /// </summary>
        MoveTo,
    }

    protected EditEvent() { }
}

public abstract record PresentationEvent(SlideId Id, EditEvent.Revision Change)
    : EditEvent
{
    public sealed record SlideChange(ISlide Slide, EditEvent.Revision Change)
        : PresentationEvent(Slide.GetSlideId(), Change)
    {
        public Docx.ChangeList.Models.Primitives.Rectangle GetRect()
        {
            // The whole-slide area runs from (0, 0) to the presentation's slide size, so every
            // slide change covers the full page.
            System.Drawing.SizeF size = Slide.Presentation.SlideSize.Size;
            return new Docx.ChangeList.Models.Primitives.Rectangle(
                new Docx.ChangeList.Models.Primitives.Point(0, 0),
                new Docx.ChangeList.Models.Primitives.Point(size.Width, size.Height)
            );
        }
    }
}

public record CellRef(int RowIndex, int ColIndex);

public abstract record Anchor
{
    /// <summary>
    /// Given a text frame, find the origin of its contents.
    /// </summary>
    public static Anchor From(ITextFrame frame)
    {
        // The shape parent is checked before the cell parent, so a frame reporting both anchors to
        // its shape.
        IShape? shape = frame.ParentShape;
        if (shape != null)
            return new ShapeAnchor(shape);

        ICell? cell = frame.ParentCell;
        if (cell != null)
            return CellAnchor.From(cell);

        // A frame with neither a shape nor a cell parent cannot be placed, so it fails rather than
        // returning a default origin.
        throw new ArgumentOutOfRangeException(nameof(frame), "Could not resolve parent of ITextFrame");
    }

    public abstract Point GetOrigin();

    public sealed record ShapeAnchor(IShape Shape) : Anchor
    {
        /// <summary>
        /// A shape's origin is its top-left X and Y on the slide.
        /// </summary>
        public override Point GetOrigin() => new(Shape.X, Shape.Y);
    }

    public sealed record CellAnchor(ITable Table, CellRef Ref) : Anchor
    {
        /// <summary>
        /// A merged cell is keyed by its first row and column, so every cell of one merge resolves
        /// to the same reference.
        /// </summary>
        public static CellAnchor From(ICell cell) => new(cell.Table, new(cell.FirstRowIndex, cell.FirstColumnIndex));

        public override Point GetOrigin()
        {
            // The first cell supplies the margins used for every cell, so all cells are measured
            // against one padding.
            ICell firstCell = Table[0, 0];
            // Because Table.X and Table.Y are the tables origin including the cell padding.
            ICell refCell = Table[Ref.ColIndex, Ref.RowIndex];

            // Vertical shift of the text start inside the referenced cell, chosen by its anchor
            // type. Margins come from the first cell, not the referenced one. Example: Center with
            // Height 40, MarginTop 5 and MarginBottom 5 gives (40 - 5 - 5) / 2 = 15.
            double refCellVerticalOffset = refCell.TextAnchorType switch
            {
                TextAnchorType.Center => (refCell.Height - firstCell.MarginTop - firstCell.MarginBottom) / 2,
                TextAnchorType.Bottom => refCell.Height - firstCell.MarginTop,
                TextAnchorType.Top or _ => -firstCell.MarginTop,
            };
            // Left margin is subtracted and the vertical offset is added to the cell position
            // within the table, which is in turn offset by the table position.
            return new Point(Table.X + refCell.OffsetX - firstCell.MarginLeft, Table.Y + refCell.OffsetY + refCellVerticalOffset);
        }
    }
}

/// <summary>
/// A <see cref="Portion"/> object can be realized multiple places in the presentation.
/// For example, a table, or when a slide is duplicated (when rendered for animations).
/// In each case, <see cref="Anchor"/> tracks these different occurances.
/// </summary>
public sealed record PortionRef(Anchor Anchor, IPortion Portion)
{
    /// <inheritdoc cref="RectExtensions.GetRect(IPortion, Anchor)"/>
    public Rectangle GetRect() => RectExtensions.GetRect(Portion, Anchor);

    public string Text => Portion.Text;
}
