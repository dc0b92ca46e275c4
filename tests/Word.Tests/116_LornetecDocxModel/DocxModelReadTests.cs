/*
 * Tests DocxModel reading and saving. The SDK (aliased W) writes packages into temp files,
 * DocxModel opens them, and the tests check paragraphs, text styles, comments, content controls
 * and effective paragraph properties. Save tests edit through the model, save to a second file,
 * and inspect the raw main-part XML. Two tests check the ordinal text formatters directly, and
 * each file test deletes its temp files in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Docx.Model;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Numbering.Ordinals;
using Lornetec.Docx.Model.Styles;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Docx.Model.Styles.Properties;
using Xunit;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Lornetec.Word.Tests;

public class DocxModelReadTests
{
    /// <summary>
    /// Wraps a bare body in a document and uses the general writer below with no extra parts.
    /// </summary>
    private static string WriteDocx(W.Body body) => WriteDocx(new W.Document(body));

    [Fact]
    public void Open_ReadsParagraphsRunsAndText()
    {
        // "Hello " needs preserved spacing; otherwise its trailing space would not survive the
        // round trip into "Hello world".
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
            // The first run has no run properties, so Bold is absent altogether, not just
            // inactive.
            Assert.False(firstTexts[0].Style!.Properties.TryGet<Bold>(out _));
            Assert.True(firstTexts[1].Style!.Properties.Get<Bold>().IsActive);

            Assert.Equal("Second paragraph", string.Concat(paragraphs[1].Descendants<Text>().Select(t => t.Value)));
        }
        finally
        {
            File.Delete(path);
        }
    }

    /// <summary>
    /// addParts runs while the package is still open, so callers can add styles or comments parts;
    /// the caller owns the returned file and deletes it.
    /// </summary>
    private static string WriteDocx(W.Document document, Action<DocumentFormat.OpenXml.Packaging.MainDocumentPart>? addParts = null)
    {
        var path = Path.Combine(Path.GetTempPath(), $"docxmodel-{Guid.NewGuid():N}.docx");
        using (var doc = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
        {
            var main = doc.AddMainDocumentPart();
            main.Document = document;
            addParts?.Invoke(main);
        }
        return path;
    }

    [Fact]
    public void Open_ReadsModernCommentAuthorAndDate()
    {
        // The comment's paragraph paraId matches the commentsIds entry, which gives it a
        // durableId; with that link the comment is expected to appear among ModernComments.
        const string comments =
            "<w:comments xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\" " +
            "xmlns:w14=\"http://schemas.microsoft.com/office/word/2010/wordml\">" +
            "<w:comment w:id=\"0\" w:author=\"Ann\" w:date=\"2024-01-02T03:04:05Z\" w:initials=\"A\">" +
            "<w:p w14:paraId=\"1A2B3C4D\"><w:r><w:t>Note</w:t></w:r></w:p></w:comment></w:comments>";
        const string commentIds =
            "<w16cid:commentsIds xmlns:w16cid=\"http://schemas.microsoft.com/office/word/2016/wordml/cid\">" +
            "<w16cid:commentId w16cid:paraId=\"1A2B3C4D\" w16cid:durableId=\"5E6F7A8B\"/></w16cid:commentsIds>";
        var path = WriteDocx(
            new W.Document(new W.Body(new W.Paragraph(new W.Run(new W.Text("Text"))))),
            main =>
            {
                Feed(main.AddNewPart<WordprocessingCommentsPart>(), comments);
                Feed(main.AddNewPart<WordprocessingCommentsIdsPart>(), commentIds);
            });
        try
        {
            using var model = DocxModel.Open(path);

            var comment = model.MainDocumentPart.Comments.Comments.ModernComments.Single();
            Assert.Equal("Ann", comment.Author);
            // The date comes back as the same string that was in the XML.
            Assert.Equal("2024-01-02T03:04:05Z", comment.DateUtc);
        }
        finally
        {
            File.Delete(path);
        }

        // FileMode.Create replaces the part's content, and the writer is disposed before the
        // stream, so its buffer is flushed into the part.
        static void Feed(OpenXmlPart part, string xml)
        {
            using var stream = part.GetStream(FileMode.Create);
            using var writer = new StreamWriter(stream);
            writer.Write(xml);
        }
    }

    /// <summary>
    /// Deletes both the input and the saved file, so callers that use it do not delete the path
    /// themselves.
    /// </summary>
    private static string SaveAndReadMainXml(string path, Action<DocxModel>? edit = null)
    {
        var saved = Path.Combine(Path.GetTempPath(), $"docxmodel-{Guid.NewGuid():N}.docx");
        try
        {
            // The model is disposed before the saved file is opened with the SDK below.
            using (var model = DocxModel.Open(path))
            {
                edit?.Invoke(model);
                model.Save(saved);
            }
            using var doc = WordprocessingDocument.Open(saved, false);
            using var reader = new StreamReader(doc.MainDocumentPart!.GetStream());
            return reader.ReadToEnd();
        }
        finally
        {
            File.Delete(path);
            File.Delete(saved);
        }
    }

    [Fact]
    public void Save_KeepsDocumentBackground()
    {
        var path = WriteDocx(new W.Document(
            new W.DocumentBackground { Color = "FF0000" },
            new W.Body(new W.Paragraph(new W.Run(new W.Text("Text"))))));

        var xml = SaveAndReadMainXml(path);

        // Only the start of the tag is matched, leaving the color attribute free.
        Assert.Contains("<w:background", xml);
        Assert.Contains("Text", xml);
    }

    [Fact]
    public void Save_WritesMiddleDotPositionalTabLeaderInSchemaCase()
    {
        var path = WriteDocx(new W.Document(new W.Body(new W.Paragraph(new W.Run(
            new W.PositionalTab
            {
                Alignment = W.AbsolutePositionTabAlignmentValues.Right,
                RelativeTo = W.AbsolutePositionTabPositioningBaseValues.Margin,
                Leader = W.AbsolutePositionTabLeaderCharValues.MiddleDot,
            })))));

        var xml = SaveAndReadMainXml(path);

        // The leader must be written in the schema's spelling "middleDot", not the capitalised
        // spelling of the SDK enum member.
        Assert.Contains("w:leader=\"middleDot\"", xml);
    }

    [Fact]
    public void Save_KeepsContentControlOfAParagraphMarkedAsMoved()
    {
        var path = WriteDocx(new W.Document(new W.Body(
            new W.Paragraph(new W.SdtRun(new W.SdtContentRun(new W.Run(new W.Text("Moved"))))))));

        // Marks the only paragraph as moved away before saving; the content control inside it must
        // still be written out.
        var xml = SaveAndReadMainXml(path, model => model.MainDocumentPart.Root.Body.Elements<Paragraph>().Single()
            .SetRevision(new Revision.MoveFrom("Ann", "2024-01-02T03:04:05Z", null!)));

        Assert.Contains("<w:sdt>", xml);
        Assert.Contains("Moved", xml);
    }

    [Fact]
    public void CardinalText_ExactHundred_HasNoTail()
    {
        // 300 is an exact hundred, so nothing follows "Three hundred".
        Assert.Equal("Three hundred", new CardinalText().At(300));
    }

    [Fact]
    public void JapaneseCounting_CompoundTens_KeepsTheTenMarker()
    {
        // 23 is written as the digit two, the ten marker and the digit three; the marker must stay
        // even though a digit precedes it.
        Assert.Equal("二十三", new JapaneseCounting().At(23));
    }

    [Fact]
    public void Open_SdtTypeFollowedByAnotherProperty_KeepsTheType()
    {
        // The text-type element comes before the id element in the properties, and reading the id
        // must not replace the type already read.
        var path = WriteDocx(new W.Body(
            new W.SdtBlock(
                new W.SdtProperties(new W.SdtContentText(), new W.SdtId { Val = 7 }),
                new W.SdtContentBlock(new W.Paragraph(new W.Run(new W.Text("x")))))));
        try
        {
            using var model = DocxModel.Open(path);

            var sdt = model.MainDocumentPart.Root.Body.Descendants<Sdt>().Single();
            Assert.IsType<SdtText>(sdt.Properties.Type);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void EffectiveSpacing_AutospacingOffInStyle_KeepsExplicitSpaceBefore()
    {
        // The paragraph's own spacing sets only the line value, and the style gives Before 240
        // with autospacing off. The effective Before should stay 240 after both are merged.
        var path = WriteDocx(new W.Document(new W.Body(
                new W.Paragraph(
                    new W.ParagraphProperties(new W.ParagraphStyleId { Val = "S" }, new W.SpacingBetweenLines { Line = "360" }),
                    new W.Run(new W.Text("x"))))),
            main => main.AddNewPart<StyleDefinitionsPart>().Styles = new W.Styles(new W.Style(
                new W.StyleParagraphProperties(new W.SpacingBetweenLines { Before = "240", BeforeAutoSpacing = false }))
            { Type = W.StyleValues.Paragraph, StyleId = "S" }));
        try
        {
            using var model = DocxModel.Open(path);

            var paragraph = model.MainDocumentPart.Root.Body.Elements<Paragraph>().Single();
            // The static builder and the per-part cache below compute the same effective
            // properties through different entry points.
            var spacing = EffectiveStyleBuilder.GetEffectiveParagraphProperties(paragraph, model).Get<ParagraphSpacing>();
            Assert.Equal(240, spacing.Before);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void EffectiveStyleCache_ParagraphWithoutDirectFormatting_TakesDefaultParagraphStyle()
    {
        // The paragraph names no style, so the effective Before of 240 can only come from Normal
        // being marked as the default.
        var path = WriteDocx(new W.Document(new W.Body(new W.Paragraph(new W.Run(new W.Text("x"))))),
            main => main.AddNewPart<StyleDefinitionsPart>().Styles = new W.Styles(new W.Style(
                new W.StyleParagraphProperties(new W.SpacingBetweenLines { Before = "240" }))
            { Type = W.StyleValues.Paragraph, StyleId = "Normal", Default = true }));
        try
        {
            using var model = DocxModel.Open(path);

            var paragraph = model.MainDocumentPart.Root.Body.Elements<Paragraph>().Single();
            var properties = model.MainDocumentPart.EffectiveStyleCache.GetEffectiveParagraphProperties(paragraph);
            Assert.Equal(240, properties.Get<ParagraphSpacing>().Before);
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
        // Plain text with a .docx name, so opening fails at package level; ThrowsAny accepts any
        // exception type.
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
