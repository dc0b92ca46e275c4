using Lornetec.CompareRunner.Messages;
using Lornetec.Utilities.NetStandard.Files;
using Xunit;

namespace Lornetec.Runner.Tests;

/// <summary>Word compare and text-only compare: two .docx files in, one revision document out.</summary>
[Collection(RunnerCollection.Name)]
public sealed class WordCompareTests(RunnerHarness runner)
{
    [Fact]
    public void DocxCompareWritesTheChangedWordAsDeletionAndInsertion()
    {
        var revision = RedlineTests.Compare(runner, "The quick brown fox jumps over the lazy dog.", "The quick red fox jumps over the lazy dog.");

        var (inserted, deleted) = RunnerFiles.Revisions(revision);
        Assert.Contains("red", inserted);
        Assert.Contains("brown", deleted);
        Assert.DoesNotContain("quick", inserted + deleted);
    }

    [Fact(Skip = "Aspose.Words activation reads 073's embedded third-party licence files, which are not in the project")]
    public void TextOnlyCompareMarksOnlyTheChangedText()
    {
        var left = RunnerFiles.Docx(runner.Folder, "to-left.docx", "Payment is due within thirty days.");
        var right = RunnerFiles.Docx(runner.Folder, "to-right.docx", "Payment is due within sixty days.");

        var response = runner.Run<DocxCompareResponse>(new DocxTextOnlyCompareRequest(RunnerHarness.NewContext())
        {
            LeftFilePath = new FilePath(left),
            RightFilePath = new FilePath(right),
        });

        var (inserted, deleted) = RunnerFiles.Revisions(response.RevisionDocxFilePath);
        Assert.Contains("sixty", inserted);
        Assert.Contains("thirty", deleted);
        Assert.DoesNotContain("Payment", inserted + deleted);
    }
}
