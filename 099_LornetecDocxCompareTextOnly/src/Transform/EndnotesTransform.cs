/*
 * Turns endnotes into ordinary body paragraphs so they are compared as text. First the reference
 * marks are refreshed. Each endnote then gets a superscript copy of its displayed label inserted
 * where it stood, and its paragraphs are collected by section with the leading reference character
 * replaced by another copy of that label. The endnote node is then removed. Depending on the
 * document's endnote position, the collected paragraphs are appended to the end of each owning
 * section, or all of them go to the last section in section order.
 */
using System.Diagnostics.CodeAnalysis;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;
using Aw = Aspose.Words;

namespace Lornetec.Docx.Compare.TextOnly.Transform;

internal static class EndnotesTransform
{
    // Transforms endnotes by moving them inline, at the end of their section or of the
    // document depending on the endnote position, preserving their label.
    public static void InlineEndnotes(Aw::Document doc)
    {
        // This fills ActualReferenceMark, which CreateEndnoteReferenceMark reads to build the
        // label runs.
        doc.UpdateActualReferenceMarks();

        var sectionToEndnoteParagraphs = CreateEndnoteParagraphsBySection(doc);

        if (!sectionToEndnoteParagraphs.Any())
            return;

        switch (doc.EndnoteOptions.Position)
        {
            case Aw.Notes.EndnotePosition.EndOfSection:
                PlaceEndnotesAtEndOfSection(sectionToEndnoteParagraphs);
                break;
            case Aw.Notes.EndnotePosition.EndOfDocument:
                PlaceEndnoteBodyAtEndOfDocument(doc, sectionToEndnoteParagraphs);
                break;
            default:
                // This throws after the endnotes have already been removed by
                // CreateEndnoteParagraphsBySection, so nothing is re-placed.
                throw new InvalidCaseException(doc.EndnoteOptions.Position);
        }
    }

    private static DefaultDictionary<Aw::Section, List<Aw::Paragraph>> CreateEndnoteParagraphsBySection(
        Aw::Document doc)
    {
        var result = new DefaultDictionary<Aw::Section, List<Aw::Paragraph>>();

        var endnotes = doc.GetChildNodes(Aw::NodeType.Footnote, true).Cast<Aw::Notes.Footnote>()
            .Where(fn => fn.FootnoteType == Aw::Notes.FootnoteType.Endnote)
            .ToList();

        if (!endnotes.Any())
            return result;

        foreach (var endnote in endnotes)
        {
            // An endnote with no Section ancestor is skipped and is neither inlined nor removed.
            if (endnote.GetAncestor(Aw::NodeType.Section) is not Aw::Section section)
                continue;

            var referenceMark = CreateEndnoteReferenceMark(doc, endnote);
            // The clone lets the original run be used inside the endnote text, because one node
            // cannot sit in two places. The inline copy goes before the endnote, so it stays after
            // endnote.Remove().
            endnote.ParentNode?.InsertBefore(referenceMark.Clone(true), endnote);

            // The collected paragraphs stay referenced after Remove detaches the endnote, and they
            // are re-parented when appended later.
            result[section].AddRange(PreprocessPreservingEndnote(endnote, referenceMark));

            endnote.Remove();
        }

        return result;
    }

    private static void PlaceEndnotesAtEndOfSection(
        DefaultDictionary<Aw::Section, List<Aw::Paragraph>> sectionToEndnoteParagraphs)
    {
        if (!sectionToEndnoteParagraphs.Any())
            return;

        foreach (var (section, paragraphs) in sectionToEndnoteParagraphs)
        {
            if (section.Body is not { } sectionBody || !paragraphs.Any())
                continue;

            foreach (var paragraph in paragraphs)
                sectionBody.AppendChild(paragraph);
        }
    }

    private static void PlaceEndnoteBodyAtEndOfDocument(
        Aw::Document doc,
        DefaultDictionary<Aw::Section, List<Aw::Paragraph>> sectionToEndnoteParagraphs)
    {
        var allParagraphs = new List<Aw::Paragraph>();
        // Iterating doc.Sections keeps the endnotes in document section order rather than
        // dictionary order.
        foreach (var section in doc.Sections.Cast<Aw::Section>())
        {
            if (sectionToEndnoteParagraphs.TryGetValue(section, out var sectionParagraphs)
                && sectionParagraphs.Any())
            {
                allParagraphs.AddRange(sectionParagraphs);
            }
        }

        if (!allParagraphs.Any())
            return;

        // If there is no last section with a body, nothing is appended.
        if (doc.Sections.Cast<Aw::Section>().LastOrDefault()?.Body is not { } lastBody)
            return;

        foreach (var paragraph in allParagraphs)
            lastBody.AppendChild(paragraph);
    }

    private static Aw::Run CreateEndnoteReferenceMark(Aw::Document doc, Aw::Notes.Footnote fn)
    {
        var endnoteRef = new Aw::Run(doc, fn.ActualReferenceMark);
        endnoteRef.Font.Superscript = true;
        return endnoteRef;
    }

    // Replace the leading endnote reference character with the given reference mark.
    [SuppressMessage("ReSharper", "ForeachCanBePartlyConvertedToQueryUsingAnotherGetEnumerator")]
    private static List<Aw::Paragraph> PreprocessPreservingEndnote(Aw::Notes.Footnote fn, Aw::Run endnoteReferenceMark)
    {
        var result = fn.Paragraphs.Cast<Aw::Paragraph>().ToList();

        if (!result.Any())
            return result;

        var firstParagraph = result[0];
        // Only a SpecialChar first child counts as the reference character. Otherwise the
        // paragraphs are returned unchanged and the mark run is never inserted.
        if (firstParagraph.FirstChild is not Aw::SpecialChar tabChar)
            return result;

        // Inserting before removing puts the mark exactly where the character was, at the start of
        // the paragraph.
        firstParagraph.InsertBefore(endnoteReferenceMark, tabChar);
        tabChar.Remove();

        return result;
    }
}
