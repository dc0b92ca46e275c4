/*
 * Removes footnote and endnote reference inlines from a block list and adds one Info diagnostic
 * for each reference it removes. It walks into table cells, inline and anchored text boxes,
 * shapes, floating anchors and group children. The block-level method copies tables and passes
 * each paragraph to the paragraph method, which calls the inline and anchored-content overloads.
 * Those overloads call back into the block-level method for any nested block list, so removal
 * reaches content at any depth.
 */
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Parsing;

internal static class NoteReferenceDropper
{
    internal static IReadOnlyList<DocumentBlock> DropUnsupportedNoteReferences(
        IReadOnlyList<DocumentBlock> blocks,
        List<Diagnostic> diagnostics)
    {
        // Always returns a new array. Blocks that are neither paragraphs nor tables pass through
        // as they are, and every row and cell is copied even when it holds nothing to remove.
        return blocks.Select(block => block switch
        {
            ParagraphModel paragraph => DropUnsupportedNoteReferences(paragraph, diagnostics),
            TableModel table => table with
            {
                Rows = table.Rows.Select(row => row with
                {
                    Cells = row.Cells.Select(cell => cell with
                    {
                        Blocks = DropUnsupportedNoteReferences(cell.Blocks, diagnostics),
                    }).ToArray(),
                }).ToArray(),
            },
            _ => block,
        }).ToArray();
    }

    private static ParagraphModel DropUnsupportedNoteReferences(
        ParagraphModel paragraph,
        List<Diagnostic> diagnostics)
    {
        // Copy-on-write: result stays null until the first inline that is removed or replaced, and
        // is then seeded with the inlines before it, so an unchanged paragraph comes back as the
        // same instance. For inlines [text, note, text], the note at index 1 seeds result with the
        // first text, and the second text is appended.
        List<Inline>? result = null;
        for (var i = 0; i < paragraph.Inlines.Count; i++)
        {
            var inline = paragraph.Inlines[i];
            if (inline is NoteReferenceModel reference)
            {
                result ??= [.. paragraph.Inlines.Take(i)];
                diagnostics.Add(new Diagnostic(
                    "footnote-in-header-footer-unsupported",
                    DiagnosticSeverity.Info,
                    $"A {(reference.IsEndnote ? "endnote" : "footnote")} reference inside header/footer content is not supported; it was dropped.",
                    reference.SourcePath));
                // Skipping the Add below is what removes the reference from the copied list.
                continue;
            }

            // Text boxes, shapes and floating anchors come back as new records from a with
            // expression, so they always start the copy; other inlines come back as the same
            // instance.
            var updated = DropUnsupportedNoteReferences(inline, diagnostics);
            if (!ReferenceEquals(updated, inline))
            {
                result ??= [.. paragraph.Inlines.Take(i)];
            }

            result?.Add(updated);
        }

        return result is null ? paragraph : paragraph with { Inlines = result };
    }

    private static Inline DropUnsupportedNoteReferences(Inline inline, List<Diagnostic> diagnostics)
    {
        switch (inline)
        {
            case InlineTextBoxModel textBox:
                return textBox with
                {
                    Content = textBox.Content with
                    {
                        Blocks = DropUnsupportedNoteReferences(textBox.Content.Blocks, diagnostics),
                    },
                };
            case InlineShapeModel shape:
                return shape with { Content = DropUnsupportedNoteReferences(shape.Content, diagnostics) };
            case FloatingAnchor floatingAnchor:
                floatingAnchor = floatingAnchor with
                {
                    Object = floatingAnchor.Object with
                    {
                        Content = DropUnsupportedNoteReferences(floatingAnchor.Object.Content, diagnostics),
                    },
                };
                return floatingAnchor;
            default:
                return inline;
        }
    }

    private static AnchoredObjectContent DropUnsupportedNoteReferences(
        AnchoredObjectContent content,
        List<Diagnostic> diagnostics)
    {
        switch (content)
        {
            case AnchoredTextBoxContent textBox:
                return textBox with
                {
                    Blocks = DropUnsupportedNoteReferences(textBox.Blocks, diagnostics),
                };
            case AnchoredGroupContent group:
                // Each group child's content is processed recursively, so text boxes inside groups
                // are handled too.
                var children = new List<GroupChild>();
                children.AddRange(group.Children.Select(child => child with
                {
                    Content = DropUnsupportedNoteReferences(child.Content, diagnostics),
                }));
                group = group with { Children = children };
                return group;
            default:
                return content;
        }
    }
}
