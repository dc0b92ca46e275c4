/*
 * Tests the transforms that move footnotes and endnotes into the body of an Aspose.Words document.
 * The inputs are written with the Open XML SDK, loaded into Aspose.Words, transformed, saved, and
 * read back with the BodyTexts helper from HeaderFooterTransformTests. The expected result
 * replaces each note reference with a superscript mark and places each footnote's paragraphs after
 * the last paragraph ending on its page. Endnotes are placed at the end of the document, and the
 * note parts are left with no notes.
 */
using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Docx.Compare.TextOnly.Transform;
using Xunit;
using W = DocumentFormat.OpenXml.Wordprocessing;
using static Lornetec.Word.Tests.HeaderFooterTransformTests;

namespace Lornetec.Word.Tests;

public class NotesTransformTests : IDisposable
{
    private readonly string dir = Path.Combine(Path.GetTempPath(), "textonly-notes-" + Guid.NewGuid().ToString("N"));

    public NotesTransformTests() => Directory.CreateDirectory(this.dir);

    public void Dispose() => Directory.Delete(this.dir, true);

    /// <summary>
    /// A note paragraph is a run with the note's own reference mark followed by the note text,
    /// which keeps its leading space.
    /// </summary>
    private static W.Paragraph Note(OpenXmlElement mark, string text) =>
        new(new W.Run(mark), new W.Run(new W.Text(text) { Space = SpaceProcessingModeValues.Preserve }));

    /// <summary>Page 1: "A" with a footnote; page 2 (page break before): "B" with an endnote.</summary>
    private string BuildDocx()
    {
        string path = Path.Combine(this.dir, "in.docx");
        using var doc = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document);
        var main = doc.AddMainDocumentPart();
        // The footnote and the endnote both use id 1, but they live in separate parts.
        main.AddNewPart<FootnotesPart>().Footnotes = new W.Footnotes(new W.Footnote(Note(new W.FootnoteReferenceMark(), " Foot")) { Id = 1 });
        main.AddNewPart<EndnotesPart>().Endnotes = new W.Endnotes(new W.Endnote(Note(new W.EndnoteReferenceMark(), " End")) { Id = 1 });
        var a = P("A");
        a.AppendChild(new W.Run(new W.FootnoteReference { Id = 1 }));
        var b = P("B");
        // pageBreakBefore puts "B" on page 2, so the footnote's page end and the document end are
        // at different places.
        b.PrependChild(new W.ParagraphProperties(new W.PageBreakBefore()));
        b.AppendChild(new W.Run(new W.EndnoteReference { Id = 1 }));
        main.Document = new W.Document(new W.Body(a, b, new W.SectionProperties()));
        return path;
    }

    [Fact]
    public void NotesBecomeBodyParagraphs_FootnoteAfterItsPage_EndnoteAtEndOfDocument()
    {
        var doc = new global::Aspose.Words.Document(this.BuildDocx());
        doc.UpdatePageLayout();
        EndnotesTransform.InlineEndnotes(doc);
        FootnotesTransform.InlineFootnotes(doc);
        string output = Path.Combine(this.dir, "out.docx");
        doc.Save(output);

        // Footnote marks read "1" and endnote marks read "i". "A" plus its mark gives "A1", and
        // the footnote paragraph follows as "1 Foot". "B" plus its mark gives "Bi", and the
        // endnote comes last as "i End".
        Assert.Equal(new[] { "A1", "1 Foot", "Bi", "i End" }, BodyTexts(output));
        using var result = WordprocessingDocument.Open(output, false);
        var main = result.MainDocumentPart!;
        // There are four superscript runs: the two body references and the two marks that open the
        // inlined note paragraphs.
        Assert.Equal(new[] { "1", "1", "i", "i" }, main.Document.Body!.Descendants<W.Run>()
            .Where(r => r.RunProperties?.VerticalTextAlignment?.Val?.Value == W.VerticalPositionValues.Superscript).Select(r => r.InnerText));
        // the note references and the notes' own reference characters are replaced by the superscript marks
        Assert.Empty(main.Document.Descendants().Where(e => e is W.FootnoteReference or W.EndnoteReference or W.FootnoteReferenceMark or W.EndnoteReferenceMark));
        // The notes parts remain but hold no footnote or endnote elements.
        Assert.Empty(main.FootnotesPart!.Footnotes!.Elements<W.Footnote>());
        Assert.Empty(main.EndnotesPart!.Endnotes!.Elements<W.Endnote>());
    }

    [Fact]
    public void FootnoteOnAPageWhereNoParagraphEnds_IsKeptAfterTheParagraph()
    {
        // One paragraph on pages 1 to 3 (two page breaks) with its footnote on page 2.
        string path = Path.Combine(this.dir, "span.docx");
        using (var doc = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
        {
            var main = doc.AddMainDocumentPart();
            main.AddNewPart<FootnotesPart>().Footnotes = new W.Footnotes(new W.Footnote(Note(new W.FootnoteReferenceMark(), " Foot")) { Id = 1 });
            // Page breaks split the paragraph into A on page 1, B with the footnote reference on
            // page 2, and C on page 3. No paragraph ends on page 2, so the footnote must follow
            // this paragraph and come out as "AB1C" then "1 Foot".
            var p = new W.Paragraph(new W.Run(new W.Text("A")), new W.Run(new W.Break { Type = W.BreakValues.Page }),
                new W.Run(new W.Text("B")), new W.Run(new W.FootnoteReference { Id = 1 }),
                new W.Run(new W.Break { Type = W.BreakValues.Page }), new W.Run(new W.Text("C")));
            main.Document = new W.Document(new W.Body(p, new W.SectionProperties()));
        }

        var document = new global::Aspose.Words.Document(path);
        FootnotesTransform.InlineFootnotes(document);
        string output = Path.Combine(this.dir, "out.docx");
        document.Save(output);

        Assert.Equal(new[] { "AB1C", "1 Foot" }, BodyTexts(output));
    }
}
