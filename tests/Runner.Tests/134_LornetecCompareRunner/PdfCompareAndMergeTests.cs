/*
 * Builds its inputs two ways: Pdf sends a .docx through a conversion request, while WrittenPdf
 * writes a PDF directly with PdfPig into the harness folder. The compare test reads the changes
 * JSON the response points to. The merge test reads the merged PDF's text to check order.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Lornetec.CompareRunner.Messages;
using Lornetec.Utilities.NetStandard.Files;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace Lornetec.Runner.Tests;

/// <summary>PDF compare on PDFs the test writes, and document merge on PDFs the runner converts from .docx files.</summary>
[Collection(RunnerCollection.Name)]
public sealed class PdfCompareAndMergeTests(RunnerHarness runner)
{
    /// <summary>
    /// Runs a conversion request for a fresh .docx holding the given text and returns the PDF path
    /// from its response.
    /// </summary>
    private FilePath Pdf(string name, string text) =>
        runner.Run<ConversionResponse>(new ConversionRequest(RunnerHarness.NewContext())
        {
            OriginalFilePath = new FilePath(RunnerFiles.Docx(runner.Folder, name + ".docx", text)),
            TargetExtension = FileExtension.Pdf,
        }).OutputFilePath;

    /// <summary>A one-page PDF with one line of text, written with PdfPig.</summary>
    private FilePath WrittenPdf(string name, string text)
    {
        var builder = new PdfDocumentBuilder();
        var font = builder.AddStandard14Font(Standard14Font.Helvetica);
        // Text is set at 12 points at (72, 720) in PDF points from the lower-left corner, which
        // puts it near the top of the A4 page.
        builder.AddPage(PageSize.A4).AddText(text, 12, new PdfPoint(72, 720), font);
        var path = runner.PathOf(name + ".pdf");
        File.WriteAllBytes(path, builder.Build());
        return new FilePath(path);
    }

    [Fact]
    public void PdfCompareReportsTheChangedWordsAndWritesTheScrollMap()
    {
        var response = runner.Run<PdfCompareResponse>(new PdfCompareRequest(RunnerHarness.NewContext())
        {
            LeftPdfPath = WrittenPdf("pdf-left", "Delivery takes place on Monday at noon."),
            RightPdfPath = WrittenPdf("pdf-right", "Delivery takes place on Friday at noon."),
        });

        Assert.True(File.Exists(response.ScrollMapPath));
        using var changes = JsonDocument.Parse(File.ReadAllText(response.ChangesPath));
        // Only one word differs, so the changes array must hold exactly one entry.
        var change = Assert.Single(changes.RootElement.GetProperty("changes").EnumerateArray());
        Assert.Equal("replace", change.GetProperty("kind").GetString());
        Assert.Equal("Monday", change.GetProperty("leftText").GetString());
        Assert.Equal("Friday", change.GetProperty("rightText").GetString());
    }

    [Fact]
    public void MergeJoinsTheDocumentsInOrder()
    {
        var first = Pdf("merge-1", "First document.");
        var second = Pdf("merge-2", "Second document.");

        var response = runner.Run<MergeResponse>(new MergeDocumentsRequest(RunnerHarness.NewContext())
        {
            FilePaths = new List<FilePath> { first, second },
            OutputFileName = FileName.Parse("merged.pdf"),
        });

        var text = RunnerFiles.PdfText(response.ResultFilePath);
        // The IndexOf >= 0 check stops a missing first text from passing, since -1 is less than
        // any later index; the text is also the failure message.
        Assert.True(text.IndexOf("First document") >= 0 && text.IndexOf("First document") < text.IndexOf("Second document"), text);
    }
}
