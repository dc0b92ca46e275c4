using System.Collections.Generic;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Classifies a cell's final block as the terminator paragraph that follows a table. The class is
/// stateless, so every caller shares one definition.
/// </summary>
internal static class CellTerminatorParagraph
{
    /// <summary>The pattern: a final, non-first paragraph with no ink, directly after a table.</summary>
    public static bool IsPostTableTerminator(IReadOnlyList<DocumentBlock> blocks, int index)
    {
        // Index 0 never qualifies, because a terminator needs a table directly before it.
        return index > 0
               && index == blocks.Count - 1
               && blocks[index - 1] is TableModel
               && blocks[index] is ParagraphModel paragraph
               && IsInkless(paragraph);
    }

    // Drawing-only paragraphs have no Text and are NOT inkless.
    private static bool IsInkless(ParagraphModel p)
    {
        // An empty inline list counts as inkless; any non-text inline or a run with text
        // disqualifies the paragraph.
        foreach (var inl in p.Inlines)
        {
            if (inl is TextRun { Text: { Length: 0 } })
            {
                continue;
            }

            return false;
        }

        return true;
    }
}
