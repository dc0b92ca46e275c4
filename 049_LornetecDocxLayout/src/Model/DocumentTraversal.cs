/*
 * Walks a document model in a fixed order: every section's body blocks first, then each distinct
 * header, footer, footnote and separator story. Nested flattens a block depth-first, yielding it
 * before the blocks inside its table cells and inside text boxes reached through its paragraph
 * inlines. AllBlocks and AllInlines build on that flattening. Descendants also yields sections,
 * table rows, cells and inlines of the requested type. NonBodyStories tracks lists it has already
 * yielded by reference, so a story shared between sections is visited once.
 */
namespace Lornetec.Docx.Layout.Model;

public static class DocumentTraversal
{
    public static IEnumerable<DocumentBlock> AllBlocks(this DocumentModel document)
    {
        ArgumentNullException.ThrowIfNull(document);
        return document.AllStories().SelectMany(story => story.SelectMany(Nested));
    }

    /// <summary>
    /// Each section is tested before its own blocks. Non-body stories have no section node, so only
    /// their blocks, rows, cells and inlines can match.
    /// </summary>
    public static IEnumerable<T> Descendants<T>(this DocumentModel document) where T : Node
    {
        ArgumentNullException.ThrowIfNull(document);
        foreach (var section in document.Sections)
        {
            if (section is T sectionNode)
            {
                yield return sectionNode;
            }

            foreach (var nested in Descendants<T>(section.Blocks))
            {
                yield return nested;
            }
        }

        foreach (var story in document.NonBodyStories())
        foreach (var nested in Descendants<T>(story))
        {
            yield return nested;
        }
    }

    public static IEnumerable<Inline> AllInlines(this DocumentModel document)
    {
        ArgumentNullException.ThrowIfNull(document);
        // Inlines of paragraphs inside text boxes are included, because AllBlocks already surfaces
        // those paragraphs.
        return document.AllBlocks()
            .OfType<ParagraphModel>()
            .SelectMany(paragraph => paragraph.Inlines);
    }

    private static IEnumerable<IReadOnlyList<DocumentBlock>> AllStories(this DocumentModel document)
    {
        foreach (var section in document.Sections)
        {
            yield return section.Blocks;
        }

        foreach (var story in document.NonBodyStories())
        {
            yield return story;
        }
    }

    private static IEnumerable<IReadOnlyList<DocumentBlock>> NonBodyStories(this DocumentModel document)
    {
        // Lists are compared by reference, not by contents. Two sections pointing at the same
        // header list yield it once, while two equal but separate lists are both yielded.
        var emitted = new HashSet<IReadOnlyList<DocumentBlock>>(ReferenceEqualityComparer.Instance);

        foreach (var section in document.Sections)
        {
            foreach (var story in StoriesOf(section.Headers).Concat(StoriesOf(section.Footers)))
            {
                // Missing header or footer variants are null and are skipped.
                if (story is not null && emitted.Add(story))
                {
                    yield return story;
                }
            }
        }

        // Footnotes are taken in key order, so the sequence does not depend on dictionary
        // enumeration order.
        foreach (var id in document.Footnotes.Keys.Order())
        {
            var story = document.Footnotes[id].Blocks;
            if (emitted.Add(story))
            {
                yield return story;
            }
        }

        if (document.FootnoteSeparator is { } footnoteSeparator && emitted.Add(footnoteSeparator))
        {
            yield return footnoteSeparator;
        }

        if (document is { EndnoteSeparator: { } endnoteSeparator, EndnoteSeparatorSplicedIntoBody: false }
            && emitted.Add(endnoteSeparator))
        {
            yield return endnoteSeparator;
        }
    }

    private static IEnumerable<IReadOnlyList<DocumentBlock>?> StoriesOf(HeaderFooterSet set) =>
        [set.Default, set.First, set.Even];

    /// <summary>
    /// Each flattened block is tested before its parts: a table then contributes its rows and their
    /// cells, and a paragraph contributes its inlines. Blocks inside the cells come later from the
    /// same flattened sequence, so a table yields the table, then its rows and cells, then the cell
    /// contents.
    /// </summary>
    private static IEnumerable<T> Descendants<T>(IEnumerable<DocumentBlock> blocks) where T : Node
    {
        foreach (var block in blocks.SelectMany(Nested))
        {
            if (block is T node)
            {
                yield return node;
            }

            switch (block)
            {
                case TableModel table:
                    foreach (var row in table.Rows)
                    {
                        if (row is T rowNode)
                        {
                            yield return rowNode;
                        }

                        foreach (var cell in row.Cells)
                        {
                            if (cell is T cellNode)
                            {
                                yield return cellNode;
                            }
                        }
                    }

                    break;

                case ParagraphModel paragraph:
                    foreach (var inline in paragraph.Inlines)
                    {
                        if (inline is T inlineNode)
                        {
                            yield return inlineNode;
                        }
                    }

                    break;
            }
        }
    }

    /// <summary>
    /// The walk is pre-order and recursive, so it reaches tables nested in cells and text boxes
    /// inside their paragraphs at any depth. For example, a one-cell table holding paragraph P,
    /// where P contains a text box with paragraph Q, yields the table, then P, then Q.
    /// </summary>
    private static IEnumerable<DocumentBlock> Nested(DocumentBlock block)
    {
        yield return block;

        switch (block)
        {
            case TableModel table:
                foreach (var nested in table.Rows.SelectMany(row => row.Cells).SelectMany(cell => cell.Blocks).SelectMany(Nested))
                {
                    yield return nested;
                }

                break;

            case ParagraphModel paragraph:
                foreach (var nested in paragraph.Inlines.SelectMany(NestedStories).SelectMany(story => story.SelectMany(Nested)))
                {
                    yield return nested;
                }

                break;
        }
    }

    /// <summary>
    /// Inline shapes and floating anchors defer to the content overload, and every other inline
    /// contributes no stories.
    /// </summary>
    internal static IEnumerable<IReadOnlyList<DocumentBlock>> NestedStories(Inline inline) => inline switch
    {
        InlineTextBoxModel textBox => [textBox.Content.Blocks],
        InlineShapeModel shape => NestedStories(shape.Content),
        FloatingAnchor floating => NestedStories(floating.Object.Content),
        _ => [],
    };

    /// <summary>
    /// Groups recurse through their children, so text boxes inside nested groups are found. Content
    /// other than text boxes and groups yields nothing.
    /// </summary>
    internal static IEnumerable<IReadOnlyList<DocumentBlock>> NestedStories(AnchoredObjectContent content) => content switch
    {
        AnchoredTextBoxContent textBox => [textBox.Blocks],
        AnchoredGroupContent group => group.Children.SelectMany(child => NestedStories(child.Content)),
        _ => [],
    };
}
