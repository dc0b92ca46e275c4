using Xunit;

namespace Lornetec.Runner.Tests;

/// <summary>
/// Word compare: two .docx files in, one revision document out. (The text-only compare activates Aspose.Words
/// first; Word.Tests follows 099 at its licence gate and through the transform steps behind it.)
/// </summary>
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
}
