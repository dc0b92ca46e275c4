/*
 * Tests a transform that moves header and footer content into the body of an Aspose.Words
 * document. BuildDocx writes the sections with the Open XML SDK, Transform loads the file in
 * Aspose.Words, runs InlineHeadersAndFooters and saves it, and BodyTexts reads back the body
 * paragraph texts with the SDK. The expected output puts each page's header before its body text
 * and its footer after it, once per page.
 */
using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Docx.Compare.TextOnly.Transform;
using Xunit;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Lornetec.Word.Tests;

public class HeaderFooterTransformTests : IDisposable
{
    private readonly string dir = Path.Combine(Path.GetTempPath(), "textonly-tests-" + Guid.NewGuid().ToString("N"));

    public HeaderFooterTransformTests() => Directory.CreateDirectory(this.dir);

    public void Dispose() => Directory.Delete(this.dir, true);

    /// <summary>
    /// Internal so that NotesTransformTests can reuse it through a using static directive, as it
    /// does with BodyTexts.
    /// </summary>
    internal static W.Paragraph P(string text) => new(new W.Run(new W.Text(text)));

    /// <summary>One section per entry: header text, body text, footer paragraphs; later sections start on the same page.</summary>
    private string BuildDocx(params (string Header, string Body, string[] Footer)[] sections)
    {
        string path = Path.Combine(this.dir, "in.docx");
        using var doc = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document);
        var main = doc.AddMainDocumentPart();
        var body = new W.Body();
        // Each section gets its own default-type header and footer part, referenced by
        // relationship id from its sectPr.
        for (int i = 0; i < sections.Length; i++)
        {
            var header = main.AddNewPart<HeaderPart>();
            header.Header = new W.Header(P(sections[i].Header));
            var footer = main.AddNewPart<FooterPart>();
            footer.Footer = new W.Footer(sections[i].Footer.Select(P));
            var sectPr = new W.SectionProperties(
                new W.HeaderReference { Type = W.HeaderFooterValues.Default, Id = main.GetIdOfPart(header) },
                new W.FooterReference { Type = W.HeaderFooterValues.Default, Id = main.GetIdOfPart(footer) });
            // Every section after the first is continuous, so all the sections share one page.
            if (i > 0) sectPr.AppendChild(new W.SectionType { Val = W.SectionMarkValues.Continuous });

            var paragraph = P(sections[i].Body);
            // Every section but the last ends with a sectPr inside a paragraph's pPr; the last
            // sectPr is the body's final child.
            if (i < sections.Length - 1)
            {
                paragraph.PrependChild(new W.ParagraphProperties(sectPr));
                body.AppendChild(paragraph);
            }
            else
            {
                body.AppendChild(paragraph);
                body.AppendChild(sectPr);
            }
        }

        main.Document = new W.Document(body);
        return path;
    }

    private string Transform(string path)
    {
        var doc = new global::Aspose.Words.Document(path);
        HeaderFooterTransform.InlineHeadersAndFooters(doc);
        string output = Path.Combine(this.dir, "out.docx");
        doc.Save(output);
        return output;
    }

    internal static string[] BodyTexts(string path)
    {
        using var doc = WordprocessingDocument.Open(path, false);
        // Only direct body paragraphs are read, so text inside tables would be missed.
        return doc.MainDocumentPart!.Document.Body!.Elements<W.Paragraph>().Select(p => p.InnerText).ToArray();
    }

    [Fact]
    public void HeaderAndFooterBecomeBodyParagraphs()
    {
        string output = this.Transform(this.BuildDocx(("Head", "Body", new[] { "Foot" })));

        Assert.Equal(new[] { "Head", "Body", "Foot" }, BodyTexts(output));
        using var doc = WordprocessingDocument.Open(output, false);
        Assert.Empty(doc.MainDocumentPart!.Document.Descendants<W.HeaderReference>());
        Assert.Empty(doc.MainDocumentPart.Document.Descendants<W.FooterReference>());
    }

    [Fact]
    public void FooterParagraphsAreInlinedInOrder()
    {
        string output = this.Transform(this.BuildDocx(("Head", "Body", new[] { "F1", "F2" })));

        Assert.Equal(new[] { "Head", "Body", "F1", "F2" }, BodyTexts(output));
    }

    [Fact]
    public void TwoSectionsOnOnePageUseTheSecondSectionsHeaderAndFooterOnce()
    {
        string output = this.Transform(this.BuildDocx(("HeadA", "BodyA", new[] { "FootA" }), ("HeadB", "BodyB", new[] { "FootB" })));

        // On a shared page, the header and footer come from the second section: HeadB comes before
        // BodyA, and neither HeadA nor FootA appears.
        Assert.Equal(new[] { "HeadB", "BodyA", "BodyB", "FootB" }, BodyTexts(output));
    }

    [Fact]
    public void SectionWithoutItsOwnHeaderAndFooterInlinesTheInheritedOnes()
    {
        string path = this.BuildDocx(("HeadA", "BodyA", new[] { "FootA" }), ("HeadB", "BodyB", new[] { "FootB" }));
        using (var doc = WordprocessingDocument.Open(path, true))
        {
            // The second section starts a new page and keeps no header or footer of its own.
            var sectPr = doc.MainDocumentPart!.Document.Body!.GetFirstChild<W.SectionProperties>()!;
            sectPr.RemoveAllChildren();
        }

        // There are two pages, each wrapped in the first section's HeadA and FootA.
        Assert.Equal(new[] { "HeadA", "BodyA", "FootA", "HeadA", "BodyB", "FootA" }, BodyTexts(this.Transform(path)));
    }
}
