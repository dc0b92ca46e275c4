using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Appends the endnote catalog to the end of the final document section,
/// after the separator block, in invocation order. Returns the original
/// sections unchanged when there is nothing to append.
/// </summary>
internal static class EndnoteContentSplicer
{
    /// <summary>
    /// Appends endnote blocks to the final sectionPr-owned document body.
    /// </summary>
    /// <param name="sections">Parsed document sections. The final section owns the body sectPr.</param>
    /// <param name="endnotes">Endnote catalog keyed by w:id.</param>
    /// <param name="orderedIds">Endnote ids in invocation order.</param>
    /// <param name="separator">Shared endnote separator body.</param>
    /// <returns>
    /// Sections with endnotes appended (or the original list when there are no endnote blocks),
    /// and whether the separator ran as the first appended block.
    /// </returns>
    internal static (IReadOnlyList<SectionModel> Sections, bool EndnoteSeparatorUsed) AppendEndnoteContent(
        IReadOnlyList<SectionModel> sections,
        IReadOnlyDictionary<int, NoteModel> endnotes,
        IReadOnlyList<int> orderedIds,
        IReadOnlyList<DocumentBlock> separator)
    {
        if (orderedIds.Count == 0)
        {
            return (sections, false);
        }

        // Every id in the order must be a key in the catalog, or the indexer throws
        // KeyNotFoundException.
        var endnoteBlocks = orderedIds.SelectMany(id => endnotes[id].Blocks).ToArray();
        // Ids whose notes all have no blocks add nothing, so the separator is not emitted either.
        if (endnoteBlocks.Length == 0)
        {
            return (sections, false);
        }

        DocumentBlock[] appendedBlocks;
        bool separatorUsed;
        if (separator is { Count: > 0 })
        {
            // Only a leading paragraph is flagged as the note separator; any other first block is
            // kept as it is.
            var separatorParagraph = separator[0] is ParagraphModel paragraph
                ? paragraph with { IsNoteSeparator = true }
                : separator[0];
            var list = new List<DocumentBlock> { separatorParagraph };
            list.AddRange(separator.Skip(1));
            list.AddRange(endnoteBlocks);
            appendedBlocks = list.ToArray();
            separatorUsed = true;
        }
        else
        {
            appendedBlocks = endnoteBlocks.ToArray();
            separatorUsed = false;
        }

        // Assumes at least one section; an empty list gives index -1 and the array access throws.
        var tail = sections.Count - 1;
        var updated = sections.ToArray();
        // Copies the final section so the caller's section model is not changed when its Blocks
        // are replaced.
        var existingBlocks = updated[tail].Blocks;
        var finalSection = updated[tail] with { Blocks = [.. existingBlocks, .. appendedBlocks] };
        updated[tail] = finalSection;
        // The caller's list is never modified; a new array holds the updated final section.
        return (updated, separatorUsed);
    }
}
