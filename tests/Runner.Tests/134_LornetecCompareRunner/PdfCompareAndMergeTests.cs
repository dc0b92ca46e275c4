using System.Collections.Generic;
using System.IO;
using Lornetec.CompareRunner.Messages;
using Lornetec.Utilities.NetStandard.Files;
using Xunit;

namespace Lornetec.Runner.Tests;

/// <summary>PDF compare and document merge, on PDFs the runner converts from .docx files the test writes.</summary>
[Collection(RunnerCollection.Name)]
public sealed class PdfCompareAndMergeTests(RunnerHarness runner)
{
    private FilePath Pdf(string name, string text) =>
        runner.Run<ConversionResponse>(new ConversionRequest(RunnerHarness.NewContext())
        {
            OriginalFilePath = new FilePath(RunnerFiles.Docx(runner.Folder, name + ".docx", text)),
            TargetExtension = FileExtension.Pdf,
        }).OutputFilePath;

    [Fact]
    public void PdfCompareWritesTheChangesAndTheScrollMap()
    {
        var left = Pdf("pdf-left", "Delivery takes place on Monday.");
        var right = Pdf("pdf-right", "Delivery takes place on Friday.");

        var response = runner.Run<PdfCompareResponse>(new PdfCompareRequest(RunnerHarness.NewContext())
        {
            LeftPdfPath = left,
            RightPdfPath = right,
        });

        Assert.True(File.Exists(response.ChangesPath));
        Assert.True(File.Exists(response.ScrollMapPath));
        var changes = File.ReadAllText(response.ChangesPath);
        Assert.Contains("Friday", changes);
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
        Assert.True(text.IndexOf("First document") >= 0 && text.IndexOf("First document") < text.IndexOf("Second document"), text);
    }
}
