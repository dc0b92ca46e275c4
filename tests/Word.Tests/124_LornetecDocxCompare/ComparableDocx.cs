/*
 * Builds a minimal .docx on disk with one plain paragraph per input string, plus styles,
 * footnotes, endnotes, an empty comments part and settings, and returns its path.
 */
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace Lornetec.Word.Tests;

/// <summary>
/// Writes a .docx with the given paragraphs and the settings, notes, comments and styles parts Word writes into every
/// document, so the comparer finds them and adds none of its own.
/// </summary>
internal static class ComparableDocx
{
    public static string Write(string folder, string name, params string[] paragraphs)
    {
        var path = Path.Combine(folder, name);
        // Disposing the package at the end of this block saves and closes it, so the returned path
        // names a finished file that the comparer can open.
        using (var doc = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
        {
            var main = doc.AddMainDocumentPart();
            // Each string becomes one paragraph holding a single run, and Preserve keeps leading
            // and trailing spaces, so " a " keeps both of its spaces; an empty array leaves the
            // body empty.
            main.Document = new Document(new Body(paragraphs.Select(text =>
                new Paragraph(new Run(new Text(text) { Space = SpaceProcessingModeValues.Preserve })))));
            main.AddNewPart<StyleDefinitionsPart>().Styles = new Styles(
                new Style(new StyleName { Val = "Normal" }) { Type = StyleValues.Paragraph, StyleId = "Normal", Default = true });
            // Only the separator and continuation-separator notes are written, with distinct ids,
            // so no real footnote or endnote appears.
            main.AddNewPart<FootnotesPart>().Footnotes = new Footnotes(
                new Footnote(new Paragraph(new Run(new SeparatorMark()))) { Type = FootnoteEndnoteValues.Separator, Id = -1 },
                new Footnote(new Paragraph(new Run(new ContinuationSeparatorMark()))) { Type = FootnoteEndnoteValues.ContinuationSeparator, Id = 0 });
            main.AddNewPart<EndnotesPart>().Endnotes = new Endnotes(
                new Endnote(new Paragraph(new Run(new SeparatorMark()))) { Type = FootnoteEndnoteValues.Separator, Id = -1 },
                new Endnote(new Paragraph(new Run(new ContinuationSeparatorMark()))) { Type = FootnoteEndnoteValues.ContinuationSeparator, Id = 0 });
            main.AddNewPart<WordprocessingCommentsPart>().Comments = new Comments();
            // TrackRevisions switches on tracked changes in the document settings.
            main.AddNewPart<DocumentSettingsPart>().Settings = new DocumentFormat.OpenXml.Wordprocessing.Settings(new TrackRevisions());
        }

        return path;
    }
}
