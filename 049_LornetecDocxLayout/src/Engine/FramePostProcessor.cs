using Lornetec.Docx.Layout.Model;
namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// The per-fragment text-box pass: once a fragment's own lines are final, every text box and shape
/// nested inside it (a body paragraph, a table cell, a footnote) is laid out by
/// <see cref="TextBoxFrameBuilder"/>.
/// </summary>
/// <remarks>
/// Every level returns its input unchanged when nothing beneath it was rebuilt, so a line without
/// text boxes or shapes does no work, and a paragraph, row or cell is only rebuilt when one of its
/// children was.
/// </remarks>
internal sealed class FramePostProcessor(
    PageFieldContext fields, IBlockFlow flow, LayoutOptions options, LayoutContext ctx)
{
    /// <summary>
    /// Returns the fragment with any text box nested inside it populated, the list itself when
    /// nothing is rebuilt.
    /// </summary>
    public IReadOnlyList<BlockFrame> Populate(IReadOnlyList<BlockFrame> blocks) =>
        FrameRewrite.List(blocks, Populate);

    /// <summary>
    /// One block with any text box nested inside it populated; blocks other than paragraphs and
    /// tables are returned as they are.
    /// </summary>
    public BlockFrame Populate(BlockFrame block) => block switch
    {
        ParagraphFrame paragraph => Populate(paragraph),
        TableFrame table => Populate(table),
        _ => block,
    };

    /// <summary>A paragraph frame with its lines populated.</summary>
    public ParagraphFrame Populate(ParagraphFrame paragraph)
    {
        IReadOnlyList<LineFrame> lines = FrameRewrite.List(paragraph.ParagraphLines, Populate);
        return ReferenceEquals(lines, paragraph.ParagraphLines) ? paragraph : paragraph with { ParagraphLines = lines };
    }

    /// <summary>One line with its text boxes and shapes built; a line with neither is returned as it is.</summary>
    public LineFrame Populate(LineFrame line)
    {
        // The four branches rebuild only the collections that hold items, so an empty list keeps
        // its shared instance.
        if (line.TextBoxes.Count == 0)
        {
            if (line.Shapes.Count == 0)
                return line;
            // Every shape is rebuilt even when building returns an equal frame, so a line with
            // shapes always comes back as a new frame.
            return line with
            {
                Shapes = line.Shapes.Select(a => TextBoxFrameBuilder.Build(
                    a, fields, flow, options, ctx)).ToArray(),
            };
        }

        if (line.Shapes.Count == 0)
        {
            return line with
            {
                TextBoxes = line.TextBoxes.Select(a => TextBoxFrameBuilder.Build(
                    a, fields, flow, options, ctx)).ToArray(),
            };
        }

        return line with
        {
            TextBoxes = line.TextBoxes.Select(a => TextBoxFrameBuilder.Build(
                a, fields, flow, options, ctx)).ToArray(),
            Shapes = line.Shapes.Select(a => TextBoxFrameBuilder.Build(
                a, fields, flow, options, ctx)).ToArray(),
        };
    }

    /// <summary>A table frame with its row cells populated where they have nested text boxes.</summary>
    public TableFrame Populate(TableFrame table)
    {
        IReadOnlyList<RowFrame> rows = FrameRewrite.List(table.Rows, Populate);
        return ReferenceEquals(rows, table.Rows) ? table : table with { Rows = rows };
    }

    /// <summary>A row frame with its cells populated where they have nested text boxes.</summary>
    public RowFrame Populate(RowFrame row)
    {
        IReadOnlyList<CellFrame> cells = FrameRewrite.List(row.Cells, Populate);
        return ReferenceEquals(cells, row.Cells) ? row : row with { Cells = cells };
    }

    /// <summary>A cell frame with its blocks populated where they have nested text boxes.</summary>
    public CellFrame Populate(CellFrame cell)
    {
        IReadOnlyList<BlockFrame> blocks = Populate(cell.Blocks);
        return ReferenceEquals(blocks, cell.Blocks) ? cell : cell with { Blocks = blocks };
    }

    /// <summary>
    /// Footnote areas are not reached through the block dispatch above, so callers pass them in
    /// here directly.
    /// </summary>
    public FootnoteAreaFrame Populate(FootnoteAreaFrame footnotes)
    {
        IReadOnlyList<FootnoteEntryFrame> notes = FrameRewrite.List(footnotes.Notes, Populate);
        return ReferenceEquals(notes, footnotes.Notes) ? footnotes : footnotes with { Notes = notes };
    }

    public FootnoteEntryFrame Populate(FootnoteEntryFrame entry)
    {
        IReadOnlyList<BlockFrame> blocks = Populate(entry.Blocks);
        return ReferenceEquals(blocks, entry.Blocks) ? entry : entry with { Blocks = blocks };
    }
}
