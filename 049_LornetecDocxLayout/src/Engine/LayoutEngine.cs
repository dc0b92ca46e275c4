using Lornetec.Docx.Layout.Fonts;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Lays a <see cref="DocumentModel"/> out into fixed pages: each section's
/// blocks are prepared into a block stream, then the pages are flowed section
/// by section, each under its own page setup and document grid.
/// Stateless and immutable (its font environment), so one instance can be
/// shared and called from concurrent threads.
/// </summary>
public sealed class LayoutEngine
{
    private readonly IFontEnvironment fonts;

    public LayoutEngine(IFontEnvironment? fonts = null)
    {
        // With no environment given, the shared system font environment is used.
        this.fonts = fonts ?? SystemFontEnvironment.Shared;
    }

    /// <summary>
    /// Lays out a document. Re-entrant: the engine keeps no per-document
    /// state, so concurrent calls are safe.
    /// </summary>
    public LayoutResult Layout(DocumentModel document, LayoutOptions? options = null)
    {
        // A null options argument falls back to the shared default, but a null document throws.
        ArgumentNullException.ThrowIfNull(document);
        options ??= LayoutOptions.Default;

        // A document that embeds its own fonts, names alternates or describes
        // its fonts gets a per-layout decorated environment that takes
        // priority over the system fonts for family lookups.
        IFontEnvironment fonts = document.FontAltNames.Count > 0 || document.EmbeddedFonts.Count > 0 || document.FontDescriptors.Count > 0
            ? new DocumentFontEnvironment(this.fonts, document.FontAltNames, document.EmbeddedFonts, document.FontDescriptors)
            : this.fonts;

        var context = new LayoutContext
        {
            Fonts = fonts,
            Document = document,
            Diagnostics = new List<Diagnostic>(),
        };

        // Each section's block stream: its body without hidden paragraphs,
        // with run-in paragraphs merged.
        var sectionBlocks = new IReadOnlyList<DocumentBlock>[document.Sections.Count];
        for (int s = 0; s < sectionBlocks.Length; s++)
        {
            // Hidden paragraphs are removed before run-in merging, so a hidden paragraph never
            // takes part in a merge.
            sectionBlocks[s] = RunInParagraphMerger.Merge(
                HiddenParagraphFilter.Remove(document.Sections[s].Blocks), document.Numbering,
                context.Compatibility.HtmlParagraphAutoSpacing);
        }

        // The document's last block: the final block of the last non-empty section.
        DocumentBlock? lastBlock = null;
        // Walks back from the last section and stops at the first one with blocks, so trailing
        // empty sections are skipped; if every section is empty, lastBlock stays null.
        for (int s = sectionBlocks.Length - 1; s >= 0 && lastBlock == null; s--)
        {
            if (sectionBlocks[s].Count > 0)
            {
                IReadOnlyList<DocumentBlock> blocks = sectionBlocks[s];
                lastBlock = blocks[blocks.Count - 1];
            }
        }

        // The flow state spans all sections, so pages keep flowing across section boundaries until
        // it is finished and assembled.
        PageFlowState flow = new(document, options, new BlockFlow(), context, lastBlock);
        for (int s = 0; s < document.Sections.Count; s++)
        {
            SectionModel section = document.Sections[s];
            // The section is begun before its grid and cell-float scopes are pushed; both scopes
            // are disposed at the end of each iteration, so one section's grid never leaks into
            // the next.
            flow.BeginSection(section, s);
            using LayoutContext.GridScope grid = context.PushGrid(section.PageSetup.DocGrid);
            using LayoutContext.CellFloatPageScope cellFloatPage = context.PushCellFloatPage(section.PageSetup);
            flow.PlaceSectionBlocks(sectionBlocks[s], 0);
        }

        return flow.FinishAndAssemble();
    }
}
