using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Resolves paragraph borders for runs of adjacent paragraphs that share the same borders,
/// indents and text frame. Only the first paragraph of a run draws the top border; the others
/// draw the between border in its place. Only the last paragraph of a run draws the bottom
/// border. The between border is cleared on every resolved paragraph.
/// </summary>
internal static class ParagraphBorderResolver
{
    /// <summary>
    /// Returns the input list itself when no paragraph has borders; otherwise a new array of the
    /// same length, with non-paragraph and borderless blocks copied through unchanged.
    /// </summary>
    public static IReadOnlyList<DocumentBlock> Resolve(IReadOnlyList<DocumentBlock> blocks)
    {
        bool hasBorders = false;
        for (int i = 0; i < blocks.Count; i++)
        {
            if (blocks[i] is ParagraphModel { Properties.Borders: not null })
            {
                hasBorders = true;
                break;
            }
        }

        if (!hasBorders)
        {
            return blocks;
        }

        var resolved = new DocumentBlock[blocks.Count];
        for (int i = 0; i < blocks.Count; i++)
        {
            if (blocks[i] is not ParagraphModel { Properties.Borders: { } borders } paragraph)
            {
                resolved[i] = blocks[i];
                continue;
            }

            // Neighbours are compared on their original borders, so a run is found from the input
            // list, not from already resolved entries.
            bool isFirst = i == 0 || !SharesBorderRun(blocks[i - 1], paragraph);
            bool isLast = i + 1 >= blocks.Count || !SharesBorderRun(blocks[i + 1], paragraph);
            // In a run of three, the first keeps Top, the second and third take Between as their
            // top, and only the third keeps Bottom.
            var resolvedBorders = new ParagraphBorders
            {
                Top = isFirst ? borders.Top : borders.Between,
                Bottom = isLast ? borders.Bottom : null,
                Left = borders.Left,
                Right = borders.Right,
                Between = null,
            };

            resolved[i] = paragraph with { Properties = paragraph.Properties with { Borders = resolvedBorders } };
        }

        return resolved;
    }

    private static bool SharesBorderRun(DocumentBlock block, ParagraphModel paragraph)
    {
        // A borderless or non-paragraph neighbour always ends the run, even if the indents and
        // frame match.
        return block is ParagraphModel neighbor
               && neighbor.Properties.Borders is not null
               && neighbor.Properties.Borders == paragraph.Properties.Borders
               && neighbor.Properties.StartIndent == paragraph.Properties.StartIndent
               && neighbor.Properties.EndIndent == paragraph.Properties.EndIndent
               && Equals(neighbor.Properties.TextFrame, paragraph.Properties.TextFrame);
    }
}
