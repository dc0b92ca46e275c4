/*
 * Shifts a laid-out page's content down to honour center or bottom vertical alignment.
 * ComputeOffset turns the gap between the region bottom and the content bottom into one vertical
 * offset. The TranslateY overloads then apply that offset to block frames, floating objects,
 * floating tables and column separators. Each frame is rebuilt with record `with` copies that
 * change only vertical coordinates, descending through paragraph lines, table rows and cells,
 * inline text boxes, shapes, group children and math zones. A zero offset returns the input lists
 * as they are, so callers can call the overloads without checking the offset first.
 */
namespace Lornetec.Docx.Layout.Engine;

/// <summary>Applies page vertical-alignment translation after pagination has populated
/// all relevant page content and floating-object frames.</summary>
internal static class PageVerticalAligner
{
    /// <summary>
    /// Example: with regionBottom 700 and contentBottom 600 there are 100 units of space, so Center
    /// returns 50 and Bottom returns 100.
    /// </summary>
    public static double ComputeOffset(
        Model.PageVerticalAlignment alignment,
        double regionBottom,
        double contentBottom)
    {
        // Every alignment other than Center and Bottom leaves the page where pagination put it.
        if (alignment != Model.PageVerticalAlignment.Center
            && alignment != Model.PageVerticalAlignment.Bottom)
        {
            return 0.0;
        }

        var remainingSpace = regionBottom - contentBottom;
        // A gap of 0.01 or less produces no shift, and so does content that overruns the region
        // and gives negative space, so rounding noise never nudges a page by a sliver.
        if (remainingSpace <= 0.01)
        {
            return 0.0;
        }

        return alignment == Model.PageVerticalAlignment.Center
            ? remainingSpace / 2.0
            : remainingSpace;
    }

    public static IReadOnlyList<BlockFrame> TranslateY(
        IReadOnlyList<BlockFrame> blocks,
        double dy)
    {
        // A zero offset returns the same list instance without copying; any other offset yields a
        // new list of shifted copies in the original order.
        return dy == 0.0
            ? blocks
            : [.. blocks.Select(block => TranslateBlock(block, dy))];
    }

    public static IReadOnlyList<FloatingObjectFrame> TranslateY(
        IReadOnlyList<FloatingObjectFrame> floats,
        double dy)
    {
        return dy == 0.0
            ? floats
            : [.. floats.Select(floating => TranslateFloat(floating, dy))];
    }

    public static IReadOnlyList<FloatingTableFrame> TranslateY(
        IReadOnlyList<FloatingTableFrame> tables,
        double dy)
    {
        return dy == 0.0
            ? tables
            : [.. tables.Select(table => TranslateFloatTable(table, dy))];
    }

    public static IReadOnlyList<ColumnSeparator> TranslateY(
        IReadOnlyList<ColumnSeparator> separators,
        double dy)
    {
        // Top and Bottom both move by dy, so each separator keeps its length.
        return dy == 0.0
            ? separators
            : [.. separators.Select(separator => separator with
            {
                Top = separator.Top + dy,
                Bottom = separator.Bottom + dy
            })];
    }

    private static BlockFrame TranslateBlock(BlockFrame block, double dy)
    {
        // Paragraphs and tables carry nested geometry (lines, rows, cells) that must move with
        // them; any other block kind only has its Bounds shifted.
        return block switch
        {
            ParagraphFrame paragraph => paragraph with
            {
                Bounds = TranslateRect(paragraph.Bounds, dy),
                ParagraphLines = [.. paragraph.ParagraphLines
                    .Select(line => TranslateLine(line, dy))]
            },
            TableFrame table => TranslateTable(table, dy),
            _ => block with { Bounds = TranslateRect(block.Bounds, dy) }
        };
    }

    /// <summary>
    /// Tables recurse through rows, then cells, then cell blocks via TranslateBlock, so a table
    /// nested in a cell is shifted at any depth.
    /// </summary>
    private static TableFrame TranslateTable(TableFrame table, double dy)
    {
        return table with
        {
            Bounds = TranslateRect(table.Bounds, dy),
            Rows = [.. table.Rows.Select(row => TranslateRow(row, dy))]
        };
    }

    private static RowFrame TranslateRow(RowFrame row, double dy)
    {
        return row with
        {
            Bounds = TranslateRect(row.Bounds, dy),
            Cells = [.. row.Cells.Select(cell => TranslateCell(cell, dy))]
        };
    }

    private static CellFrame TranslateCell(CellFrame cell, double dy)
    {
        return cell with
        {
            Bounds = TranslateRect(cell.Bounds, dy),
            Blocks = [.. cell.Blocks.Select(block => TranslateBlock(block, dy))]
        };
    }

    private static LineFrame TranslateLine(LineFrame line, double dy)
    {
        // Every Y-bearing member of the line moves: bounds, baseline, runs, both image rectangles,
        // inline boxes, shapes, math zones, the note separator's Y, the clip rectangle and the
        // rotation pivot. Optional members stay null when absent. Moving the pivot keeps a rotated
        // line turning about the same point relative to its shifted content.
        return line with
        {
            Bounds = TranslateRect(line.Bounds, dy),
            Baseline = line.Baseline + dy,
            Runs = [.. line.Runs.Select(run => run with
            {
                Bounds = TranslateRect(run.Bounds, dy)
            })],
            Images = [.. line.Images.Select(image => image with
            {
                Bounds = TranslateRect(image.Bounds, dy),
                ContentBounds = TranslateRect(image.ContentBounds, dy)
            })],
            TextBoxes = [.. line.TextBoxes
                .Select(box => TranslateInlineTextBox(box, dy))],
            Shapes = [.. line.Shapes
                .Select(shape => TranslateInlineShape(shape, dy))],
            MathZones = [.. line.MathZones
                .Select(zone => TranslateMathZone(zone, dy))],
            NoteSeparator = line.NoteSeparator is null
                ? null
                : line.NoteSeparator with { Y = line.NoteSeparator.Y + dy },
            ClipBounds = line.ClipBounds.HasValue
                ? TranslateRect(line.ClipBounds.Value, dy)
                : null,
            Rotation = line.Rotation.HasValue
                ? line.Rotation.Value with { PivotY = line.Rotation.Value.PivotY + dy }
                : null
        };
    }

    private static InlineTextBoxFrame TranslateInlineTextBox(
        InlineTextBoxFrame box,
        double dy)
    {
        // Both the outer and content rectangles move, and the box's child blocks go back through
        // TranslateBlock.
        return box with
        {
            Bounds = TranslateRect(box.Bounds, dy),
            ContentBounds = TranslateRect(box.ContentBounds, dy),
            Children = [.. box.Children.Select(block => TranslateBlock(block, dy))]
        };
    }

    private static InlineShapeFrame TranslateInlineShape(InlineShapeFrame shape, double dy)
    {
        return shape with
        {
            Bounds = TranslateRect(shape.Bounds, dy),
            ContentBounds = TranslateRect(shape.ContentBounds, dy),
            Children = [.. shape.Children.Select(block => TranslateBlock(block, dy))],
            GroupChildren = [.. shape.GroupChildren
                .Select(child => TranslateGroupChild(child, dy))]
        };
    }

    /// <summary>
    /// Group children recurse into their own GroupChildren, so nested groups of any depth are
    /// translated along with their child blocks.
    /// </summary>
    private static GroupChildFrame TranslateGroupChild(GroupChildFrame child, double dy)
    {
        return child with
        {
            Bounds = TranslateRect(child.Bounds, dy),
            Children = [.. child.Children.Select(block => TranslateBlock(block, dy))],
            GroupChildren = [.. child.GroupChildren
                .Select(grandChild => TranslateGroupChild(grandChild, dy))]
        };
    }

    private static FloatingObjectFrame TranslateFloat(FloatingObjectFrame floating, double dy)
    {
        // WrapBounds is shifted alongside Bounds so the wrapping area stays with the moved object.
        return floating with
        {
            Bounds = TranslateRect(floating.Bounds, dy),
            WrapBounds = TranslateRect(floating.WrapBounds, dy),
            Children = [.. floating.Children.Select(block => TranslateBlock(block, dy))],
            GroupChildren = [.. floating.GroupChildren
                .Select(child => TranslateGroupChild(child, dy))]
        };
    }

    private static FloatingTableFrame TranslateFloatTable(FloatingTableFrame table, double dy)
    {
        // The inner table goes through the same TranslateTable path as in-flow tables, while the
        // wrap rectangle is moved separately.
        return table with
        {
            Table = TranslateTable(table.Table, dy),
            WrapBounds = TranslateRect(table.WrapBounds, dy)
        };
    }

    private static MathZoneFrame TranslateMathZone(MathZoneFrame zone, double dy)
    {
        // Glyphs keep only a baseline Y, so that is the only coordinate shifted on them; fraction
        // and radical rules move by their bounds.
        return zone with
        {
            Bounds = TranslateRect(zone.Bounds, dy),
            Baseline = zone.Baseline + dy,
            Glyphs = [.. zone.Glyphs.Select(glyph => glyph with
            {
                BaselineY = glyph.BaselineY + dy
            })],
            Rules = [.. zone.Rules.Select(rule => rule with
            {
                Bounds = TranslateRect(rule.Bounds, dy)
            })]
        };
    }

    private static Model.LayoutRect TranslateRect(Model.LayoutRect rect, double dy)
    {
        // Only Y changes; the with copy carries every other member of the rectangle over as it
        // was.
        return rect with { Y = rect.Y + dy };
    }
}
