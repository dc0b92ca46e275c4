using System.Diagnostics.CodeAnalysis;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Extensions;
using Aw = Aspose.Words;

namespace Lornetec.Docx.Compare.TextOnly.Transform;

internal static class FootnotesTransform
{
    /// <summary>
    /// Transforms footnotes by moving them inline in the document body and placing them back on their correct pages.
    /// </summary>
    public static void InlineFootnotes(Aw::Document doc)
    {
        doc.UpdateActualReferenceMarks();

        // Page indexes come from layout computed before any footnote is moved, so every lookup
        // uses the original pagination.
        var layoutCollector = new Aw::Layout.LayoutCollector(doc);

        var pageToFootnoteParagraphs = CreateFootnoteParagraphsByPage(doc, layoutCollector);
        PlaceFootnoteParagraphs(doc, pageToFootnoteParagraphs, layoutCollector);
    }

    [SuppressMessage("ReSharper", "ForeachCanBePartlyConvertedToQueryUsingAnotherGetEnumerator")]
    private static DefaultDictionary<int, List<Aw::Paragraph>> CreateFootnoteParagraphsByPage(
        Aw::Document doc,
        Aw::Layout.LayoutCollector layoutCollector)
    {
        var pageToFootnoteParagraphs = new DefaultDictionary<int, List<Aw::Paragraph>>();

        var footnotes = doc.GetChildNodes(Aw::NodeType.Footnote, true).Cast<Aw::Notes.Footnote>()
            .Where(fn => fn.FootnoteType == Aw::Notes.FootnoteType.Footnote)
            .ToList();

        if (footnotes.Count == 0)
            return pageToFootnoteParagraphs;

        foreach (var fn in footnotes)
        {
            // Footnotes are grouped by the page on which they start; several on one page keep
            // their document order.
            var pageIndex = layoutCollector.GetStartPageIndex(fn);

            var referenceMark = CreateFootnoteReferenceMark(doc, fn);
            // The clone marks the reference in the text; the original run becomes the label inside
            // the moved footnote body.
            fn.ParentNode?.InsertBefore(referenceMark.Clone(true), fn);

            pageToFootnoteParagraphs[pageIndex].AddRange(PreprocessPreservingFootnote(fn, referenceMark));

            fn.Remove();
        }

        return pageToFootnoteParagraphs;
    }

    private static Aw::Run CreateFootnoteReferenceMark(Aw::Document doc, Aw::Notes.Footnote fn)
    {
        var fnRef = new Aw::Run(doc, fn.ActualReferenceMark);
        fnRef.Font.Superscript = true;
        return fnRef;
    }

    // Replace the leading footnote reference character with the given reference mark.
    [SuppressMessage("ReSharper", "ForeachCanBePartlyConvertedToQueryUsingAnotherGetEnumerator")]
    private static List<Aw::Paragraph> PreprocessPreservingFootnote(Aw::Notes.Footnote fn, Aw::Run footnoteReferenceMark)
    {
        var result = fn.Paragraphs.Cast<Aw::Paragraph>().ToList();

        if (!result.Any())
            return result;

        var firstParagraph = result[0];
        if (firstParagraph.FirstChild is not Aw::SpecialChar tabChar)
            return result;

        firstParagraph.InsertBefore(footnoteReferenceMark, tabChar);
        tabChar.Remove();

        return result;
    }

    private static void PlaceFootnoteParagraphs(
        Aw::Document doc,
        DefaultDictionary<int, List<Aw::Paragraph>> pageToFootnoteParagraphs,
        Aw::Layout.LayoutCollector layoutCollector)
    {
        if (!pageToFootnoteParagraphs.Any())
            return;

        // Enumerate the body nodes in reverse so that the footnotes of a page are
        // inserted after the last node ending on or running across that page.
        foreach (var node in (doc.Sections.Cast<Aw::Section>().SelectMany(s => s.Body.GetChildNodes(Aw::NodeType.Any, false)).ToList()).EnumerateReversed())
        {
            // Nodes inserted during this loop are not in the snapshot list, so they are never
            // looked up in the layout.
            var pageIndex = layoutCollector.GetEndPageIndex(node);
            var startPageIndex = layoutCollector.GetStartPageIndex(node);
            var pages = pageToFootnoteParagraphs.Keys
                .Where(p => p == pageIndex || (startPageIndex > 0 && p > startPageIndex))
                .OrderBy(p => p)
                .ToList();

            var insertAfterNode = node;
            foreach (var page in pages)
            {
                foreach (var paragraph in pageToFootnoteParagraphs[page])
                {
                    // Chaining insertAfterNode keeps several footnote paragraphs in their original
                    // order.
                    node.ParentNode.InsertAfter(paragraph, insertAfterNode);
                    insertAfterNode = paragraph;
                }

                // Removing the page ensures its footnotes are inserted once, after the last node
                // ending on or running across it; the loop stops once every page is placed.
                pageToFootnoteParagraphs.Remove(page);
            }

            if (pageToFootnoteParagraphs.Count == 0)
                return;
        }
    }
}
