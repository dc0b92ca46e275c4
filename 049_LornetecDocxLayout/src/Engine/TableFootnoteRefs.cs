/*
 * Walks table content depth-first and appends the Id and Number of each visible footnote reference
 * to a list that is created only on the first hit. Nested tables recurse cell by cell, skipping
 * fully hidden rows and merge continuations, and each cell's blocks are first passed through
 * HiddenParagraphFilter.Remove. Appends follow block, row, then cell order.
 */
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>Collects footnote references in table content in reading order.</summary>
internal static class TableFootnoteRefs
{
    /// <summary>
    /// refs is passed by ref so the lazily created list survives recursion; it stays null when
    /// nothing is found.
    /// </summary>
    internal static void Collect(
        IReadOnlyList<DocumentBlock> blocks, ref List<(int Id, int Number)>? refs)
    {
        foreach (var block in blocks)
        {
            switch (block)
            {
                case ParagraphModel paragraph:
                    foreach (var inline in paragraph.Inlines)
                    {
                        // Endnote references and vanished references are skipped, as are all other
                        // inline types.
                        if (inline is NoteReferenceModel { IsEndnote: false, Properties.Vanish: false } reference)
                        {
                            (refs ??= []).Add((reference.Id, reference.Number));
                        }
                    }
                    break;
                case TableModel nested:
                    // Fully hidden rows and merge continuations carry no content of their own,
                    // so their note referents are never laid out — keep them off the walk.
                    var grid = TableGridIndex.For(nested);
                    for (var r = 0; r < nested.Rows.Count; r++)
                    {
                        if (HiddenParagraphFilter.IsRowFullyHidden(nested.Rows[r]))
                        {
                            continue;
                        }

                        foreach (var cell in grid.Rows[r].Cells)
                        {
                            if (grid.IsMergedContinuation(r, cell.CellIndex)
                                || cell.IsHorizontalMergeContinuation)
                            {
                                continue;
                            }

                            Collect(HiddenParagraphFilter.Remove(cell.Cell.Blocks), ref refs);
                        }
                    }
                    break;
            }
        }
    }
}
