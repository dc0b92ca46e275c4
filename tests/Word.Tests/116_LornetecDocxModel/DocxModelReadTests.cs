using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Docx.Model;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Styles.Properties;
using Xunit;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Lornetec.Word.Tests;

public class DocxModelReadTests
{
    private static string WriteDocx(W.Body body)
    {
        var path = Path.Combine(Path.GetTempPath(), $"docxmodel-{Guid.NewGuid():N}.docx");
        using (var doc = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
        {
            var main = doc.AddMainDocumentPart();
            main.Document = new W.Document(body);
        }
        return path;
    }

    [Fact]
    public void Open_ReadsParagraphsRunsAndText()
    {
        var path = WriteDocx(new W.Body(
            new W.Paragraph(
                new W.Run(new W.Text("Hello ") { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve }),
                new W.Run(new W.RunProperties(new W.Bold()), new W.Text("world"))),
            new W.Paragraph(new W.Run(new W.Text("Second paragraph")))));
        try
        {
            using var model = DocxModel.Open(path);

            var paragraphs = model.MainDocumentPart.Root.Body.Elements<Paragraph>().ToList();
            Assert.Equal(2, paragraphs.Count);

            // Runs are flattened into the paragraph: each w:t becomes a Text carrying its run's style.
            var firstTexts = paragraphs[0].Descendants<Text>().ToList();
            Assert.Equal(new[] { "Hello ", "world" }, firstTexts.Select(t => t.Value));
            Assert.False(firstTexts[0].Style!.Properties.TryGet<Bold>(out _));
            Assert.True(firstTexts[1].Style!.Properties.Get<Bold>().IsActive);

            Assert.Equal("Second paragraph", string.Concat(paragraphs[1].Descendants<Text>().Select(t => t.Value)));
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void Open_FileThatIsNotAPackage_Throws()
    {
        var path = Path.Combine(Path.GetTempPath(), $"docxmodel-{Guid.NewGuid():N}.docx");
        File.WriteAllText(path, "this is not a zip package");
        try
        {
            Assert.ThrowsAny<Exception>(() => DocxModel.Open(path));
        }
        finally
        {
            File.Delete(path);
        }
    }
}
