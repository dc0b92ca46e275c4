using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Builds the per-page footnote area frame from a <see cref="FootnoteReserver"/>'s recorded
/// placements: one entry per footnote whose reference landed on the page, laid out into the
/// footnote column bands under the separator (the separator sits
/// <see cref="FootnoteReserver.SeparatorClearancePoints"/> below the area's typographic top).
/// Shared by flat pagination (<see cref="PageLayout"/>) and the grid engine
/// (<see cref="Grid.GridFootnoteLayout"/>) so both produce the footnote area the same way.
/// </summary>
internal static class PageFootnoteArea
{
    // Offset of the separator below the area's top, in points. (Internal: the grid engine's
    // final install pass uses the same value for its re-solved note heights.)
    internal const double NoteHangingIndentPoints = 6;

    // Separator rule geometry and spacing, in points.
    private const double SeparatorThicknessPoints = 0.5;
    private const double SeparatorGapPoints = 3;
    private const double SeparatorWidthPoints = 144;
    private const double EntrySpaceAfterPoints = 0;

    internal static FootnoteAreaFrame Build(
        FootnoteReserver reserver,
        DocumentModel document,
        double areaBottom,
        double containerX,
        double contentWidth,
        IBlockFlow flow,
        LayoutOptions options,
        LayoutContext ctx)
    {
        // The area extends to the content area's cell/page bottom so the notes sit at the foot
        // of the content region; the separator rule sits below the area's typographic top.
        double areaTop = areaBottom - reserver.AreaHeight + reserver.SeparatorClearancePoints;
        // The separator rule is drawn at contentTop, so the rule sits NoteHangingIndentPoints
        // below the area's top edge.
        double contentTop = areaTop + PageFootnoteArea.NoteHangingIndentPoints;
        // The first note starts below the rule plus the gap. For example, with an area top of 700
        // the rule is at 706 and notes begin at 709.5.
        double originY = contentTop + SeparatorThicknessPoints
            + SeparatorGapPoints;

        // Footnote-area column layout: with > 1 columns the notes are laid out side by side
        // (per-column y cursors so a tall note in one column doesn't push the next note down).
        // The number of columns is the reserver's FootnoteColumnCount.
        int footnoteColumnCount = reserver.FootnoteColumnCount;
        IReadOnlyList<ColumnBand> noteBands = ColumnBandBuilder.BuildFootnoteColumnBands(
            containerX, contentWidth, footnoteColumnCount);
        // Column assignment for the page's notes.
        int[] columnAssignments = FootnoteColumnBalancer.Assign(
            reserver.NoteHeights, footnoteColumnCount, 0);
        // There is one y cursor per column band, all starting at originY, so each column stacks
        // its own notes independently.
        double[] columnCursor = new double[noteBands.Count];
        Array.Fill(columnCursor, originY);
        // Notes place nothing on pages, so a footnote carrying a cell float must not reshape
        // text-cell page regions.
        using LayoutContext.CellFloatPageScope noPageScope = ctx.PushCellFloatPage(null);
        List<FootnoteEntryFrame> entries = new(reserver.NotesOnPage.Count);
        for (int i = 0; i < reserver.NotesOnPage.Count; i++)
        {
            (int id, int mark) = reserver.NotesOnPage[i];
            // Warn on floating objects the flow would otherwise skip silently.
            // Footnotes are not split, so a note lays out unbounded.
            if (document.Footnotes.TryGetValue(id, out NoteModel? footnote))
            {
                WarnFloatsInBlocks(footnote.Blocks, ctx);
                // An index past the balancer's assignments falls back to column 0 rather than
                // throwing.
                int column = i < columnAssignments.Length ? columnAssignments[i] : 0;
                ColumnBand band = noteBands[column];
                double cursor = columnCursor[column];
                (IReadOnlyList<BlockFrame> blocks, double height) = flow.Flow(
                    footnote.Blocks, band.X, band.Width, cursor, document.DefaultTabStop, options, ctx);
                // Each entry's rect is at least its flowed height, placed at the column cursor and
                // never clipped to areaBottom.
                entries.Add(new FootnoteEntryFrame(
                    footnote, id, mark, new LayoutRect(band.X, cursor, band.Width, height), blocks));
                // EntrySpaceAfterPoints is zero, so the next note in this column starts directly
                // under this one.
                columnCursor[column] = cursor + height + EntrySpaceAfterPoints;
            }
        }

        // The height is areaBottom minus areaTop, which is the reserver's AreaHeight less its
        // SeparatorClearancePoints.
        LayoutRect rect = new(containerX, areaTop, contentWidth, areaBottom - areaTop);
        return new FootnoteAreaFrame(
            rect,
            SeparatorTop: contentTop,
            SeparatorWidthPoints: SeparatorWidthPoints,
            SeparatorThicknessPoints: SeparatorThicknessPoints,
            Notes: entries);
    }

    // Floating objects inside footnote bodies are not laid out; warn so the silent skip is visible.
    private static void WarnFloatsInBlocks(IReadOnlyList<DocumentBlock> blocks, LayoutContext ctx)
    {
        foreach (DocumentBlock block in blocks)
        {
            switch (block)
            {
                case ParagraphModel paragraph:
                    // One warning is emitted per floating anchor, so a paragraph with several
                    // floats yields several diagnostics.
                    foreach (FloatingAnchor floating in paragraph.Inlines.OfType<FloatingAnchor>())
                    {
                        ctx.Diagnostics.Add(new Diagnostic(
                            "floating-object-in-footnote-skipped",
                            DiagnosticSeverity.Warning,
                            "Floating object anchored inside a footnote is not supported in this "
                                + "phase and was skipped.",
                            floating.SourcePath.Length > 0 ? floating.SourcePath : paragraph.SourcePath));
                    }
                    break;
                case TableModel table:
                    // Floats in a note's tables get the warning too.
                    WarnFloatsInBlocks(table.Rows.SelectMany(row => row.Cells).SelectMany(cell => cell.Blocks).ToList(), ctx);
                    break;
            }
        }
    }
}
