/*
 * Runs requests through the shared RunnerHarness from the collection fixture. The PDF path from a
 * conversion response is fed into a validation request, so each test checks two request kinds in
 * sequence.
 */
using System.IO;
using System.Linq;
using Lornetec.CompareRunner.Messages;
using Lornetec.Utilities.NetStandard.Files;
using Xunit;

namespace Lornetec.Runner.Tests;

/// <summary>Conversion to PDF, and the PDF check the desktop runs on every PDF it loads.</summary>
[Collection(RunnerCollection.Name)]
public sealed class ConversionTests(RunnerHarness runner)
{
    [Fact]
    public void DocxConvertsToAPdfThatTheRunnerThenValidates()
    {
        var docx = RunnerFiles.Docx(runner.Folder, "letter.docx", "Dear Sir, thank you for your letter.");

        var converted = runner.Run<ConversionResponse>(new ConversionRequest(RunnerHarness.NewContext())
        {
            OriginalFilePath = new FilePath(docx),
            TargetExtension = FileExtension.Pdf,
        });

        // Finding a phrase from the .docx shows the converted PDF kept its text.
        Assert.Contains("thank you for your letter", RunnerFiles.PdfText(converted.OutputFilePath));

        var validated = runner.Run<PdfValidationAndMetadataResponse>(new PdfValidationAndMetadataRequest(RunnerHarness.NewContext())
        {
            FilePath = converted.OutputFilePath,
        });

        Assert.Equal(PdfLoadResult.Success, validated.Result);
        Assert.True(File.Exists(validated.PdfFileCopy));
        // Validation returns a copy of the PDF at a different path from the one it was given.
        Assert.NotEqual(converted.OutputFilePath, validated.PdfFileCopy);
    }

    [Fact]
    public void ContentCheckFindsTextInAConvertedDocument()
    {
        // A portrait page with fewer than 200 non-whitespace characters counts as an image page:
        // eight sentences of 38 make the text count.
        var docx = RunnerFiles.Docx(runner.Folder, "memo.docx",
            string.Join(" ", Enumerable.Repeat("This memo has plenty of text on its only page.", 8)));
        var converted = runner.Run<ConversionResponse>(new ConversionRequest(RunnerHarness.NewContext())
        {
            OriginalFilePath = new FilePath(docx),
            TargetExtension = FileExtension.Pdf,
        });

        // CheckFileContent is set so the response carries the IsLikelyImage metadata read below.
        var validated = runner.Run<PdfValidationAndMetadataResponse>(new PdfValidationAndMetadataRequest(RunnerHarness.NewContext())
        {
            FilePath = converted.OutputFilePath,
            CheckFileContent = true,
        });

        // The metadata value is a string, so the test compares against "False", not a bool.
        Assert.Equal("False", validated.Metadata![MetadataKey.IsLikelyImage]);
    }
}
