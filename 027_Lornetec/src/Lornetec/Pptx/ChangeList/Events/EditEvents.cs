/*
 * Converts Aspose.Slides geometry into the shared point and rectangle primitives, measuring
 * tables, shapes, text portions and paragraphs as top-left and bottom-right corner pairs. Points
 * can also be ordered in reading order. It also defines the speaker-note edit event, in which each
 * paragraph carries a marker revision plus text runs that each have their own revision.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Aspose.Slides;
using Lornetec.Docx.ChangeList.Models.Primitives;
using PtPoint = Lornetec.Docx.ChangeList.Models.Primitives.Point;
using PtRegion = Lornetec.Docx.ChangeList.Models.Primitives.Region;
using PtRectangle = Lornetec.Docx.ChangeList.Models.Primitives.Rectangle;

namespace Lornetec.Pptx.ChangeList.Events;

internal static class RectExtensions
{
    public static PtPoint ToPoint(this PointF pointF) =>
        new((double)pointF.X, (double)pointF.Y);

    /// <summary>
    /// A RectangleF at (10,20) with size 5x3 becomes the corner pair (10,20)-(15,23).
    /// </summary>
    public static PtRectangle ToRectangle(this RectangleF rectF) =>
        new(new((double)rectF.Left, (double)rectF.Top),
            new((double)rectF.Right, (double)rectF.Bottom));

    /// <summary>
    /// Covers a cell range. The top-left corner comes from the first cell's offsets, and the
    /// bottom-right corner adds the last cell's width and height to its offsets. Both corners are
    /// shifted by the table frame's location.
    /// </summary>
    public static PtRectangle GetRect(this ITable table, CellRef topLeftRef, CellRef bottomRightRef)
    {
        var tableOrigin = table.Frame.Rectangle.Location;

        // The indexer takes the column index first, then the row index.
        var topLeftCell = table[topLeftRef.ColIndex, topLeftRef.RowIndex];
        var topLeftD = new PtPoint(tableOrigin.X + topLeftCell.OffsetX, tableOrigin.Y + topLeftCell.OffsetY);

        var bottomRightCell = table[bottomRightRef.ColIndex, bottomRightRef.RowIndex];
        var bottomRightD = new PtPoint(
            tableOrigin.X + bottomRightCell.OffsetX + bottomRightCell.Width,
            tableOrigin.Y + bottomRightCell.OffsetY + bottomRightCell.Height);

        return new(topLeftD, bottomRightD);
    }

    public static PtRectangle GetRect(this IShape shape)
    {
        var tl = new PtPoint(shape.X, shape.Y);
        var br = new PtPoint(shape.X + shape.Width, shape.Y + shape.Height);
        return new(tl, br);
    }

    /// <summary>
    /// The portion rectangle is relative to the anchor origin. With origin (100,50) and a portion
    /// at (10,5) sized 40x12, the result is (110,55)-(150,67).
    /// </summary>
    public static PtRectangle GetRect(this IPortion portion, Anchor anchor)
    {
        var origin = anchor.GetOrigin();

        var portionRect = portion.GetRect();

        return new(
            new PtPoint(origin.X + portionRect.X, origin.Y + portionRect.Y),
            new PtPoint(origin.X + portionRect.X + portionRect.Width,
                        origin.Y + portionRect.Y + portionRect.Height));
    }

    public static PtRectangle GetRect(this IParagraph paragraph, Anchor anchor)
    {
        var origin = anchor.GetOrigin();

        var paragraphRect = paragraph.GetRect();

        // The effective indent moves only the left edge, while the right edge keeps the unindented
        // width. An indented paragraph's rectangle therefore becomes narrower.
        var paragraphFormatEffective = paragraph.ParagraphFormat.GetEffective();

        return new(
            new PtPoint(origin.X + paragraphRect.X + paragraphFormatEffective.Indent,
                        origin.Y + paragraphRect.Y),
            new PtPoint(origin.X + paragraphRect.X + paragraphRect.Width,
                        origin.Y + paragraphRect.Y + paragraphRect.Height));
    }

    /// <summary>
    /// Compares Y first and X only on ties, giving top-to-bottom then left-to-right order. For
    /// example, (5,10) sorts before (1,20).
    /// </summary>
    public static int CompareTo(this PtPoint p, PtPoint q)
    {
        var cmp1 = p.Y.CompareTo(q.Y);
        return cmp1 != 0 ? cmp1 : p.X.CompareTo(q.X);
    }
}

internal record SpeakerNote(IReadOnlyList<NoteParagraph> Paragraphs) : EditEvent;

internal record NoteParagraph(EditEvent.Revision MarkerChange)
{
    /// <summary>
    /// Appends runs in call order, each with its own revision, separate from the paragraph's
    /// MarkerChange.
    /// </summary>
    public void Add(string Text, EditEvent.Revision Change) => Content.Add(new(Text, Change));

    public List<TextOperation> Content { get; } = [];

    public record struct TextOperation(string Text, EditEvent.Revision Change);
}
