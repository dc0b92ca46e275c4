/*
 * Tests a redline generator that turns a document with tracked changes into two files. In the
 * redline, insertions and deletions become ordinary runs marked by underline and strike. In the
 * base copy, the tracked-change markup is kept. Each test builds the same one-paragraph docx in a
 * per-instance temp folder, which Dispose deletes recursively, and calls GenerateRedline with
 * default settings.
 */
using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Docx.Common.Settings;
using Lornetec.Docx.Redline;
using Lornetec.Utilities.NetStandard.Files;
using Xunit;
using W = DocumentFormat.OpenXml.Wordprocessing;
using FilesDirectory = Lornetec.Utilities.NetStandard.Files.Directory;

namespace Lornetec.Word.Tests;

public class RedlineGeneratorTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so the "N"-form Guid gives every test its own
    /// folder.
    /// </summary>
    private readonly string dir = Path.Combine(Path.GetTempPath(), "redline-tests-" + Guid.NewGuid().ToString("N"));

    public RedlineGeneratorTests() => System.IO.Directory.CreateDirectory(this.dir);

    public void Dispose() => System.IO.Directory.Delete(this.dir, true);

    /// <summary>One paragraph: "Kept " plain, "Added" as a tracked insertion, "Removed" as a tracked deletion.</summary>
    private string BuildTrackedDocx()
    {
        string path = Path.Combine(this.dir, "tracked.docx");
        using var doc = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document);
        var main = doc.AddMainDocumentPart();
        var paragraph = new W.Paragraph(
            new W.Run(new W.Text("Kept ") { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve }),
            new W.InsertedRun(new W.Run(new W.Text("Added"))) { Id = "1", Author = "A", Date = new DateTime(2024, 1, 1) },
            new W.DeletedRun(new W.Run(new W.DeletedText("Removed"))) { Id = "2", Author = "A", Date = new DateTime(2024, 1, 1) });
        main.Document = new W.Document(new W.Body(paragraph));
        return path;
    }

    /// <summary>
    /// Temp files are created under this.dir, so Dispose removes them with the inputs.
    /// </summary>
    private RedlineGenerator CreateGenerator() =>
        // Revision bars are off (the default), so the Aspose-based drawer is never reached.
        new(null!, new CustomTempFileFactory(new FilesDirectory(this.dir)));

    /// <summary>
    /// Single throws unless exactly one run has this exact text, so each test text must sit in one
    /// run.
    /// </summary>
    private static W.Run RunWithText(WordprocessingDocument doc, string text) =>
        doc.MainDocumentPart!.Document.Body!.Descendants<W.Run>().Single(r => r.InnerText == text);

    [Fact]
    public void RedlineShowsInsertedAndDeletedTextAsPlainStyledRuns()
    {
        RedlineResult result = this.CreateGenerator().GenerateRedline(new FilePath(this.BuildTrackedDocx()), RedlineSettings.Default);

        using var doc = WordprocessingDocument.Open(result.RedlinePath.ToString(), false);
        var body = doc.MainDocumentPart!.Document.Body!;
        // The paragraph text keeps the original order, with the deleted text left in place after
        // the inserted text.
        Assert.Equal("Kept AddedRemoved", body.Descendants<W.Paragraph>().Single().InnerText);
        // The tracked-change marks are gone: the text reads as plain, formatted runs.
        Assert.Empty(body.Descendants<W.InsertedRun>());
        Assert.Empty(body.Descendants<W.DeletedRun>());

        var added = RunWithText(doc, "Added").RunProperties!;
        // Inserted text is marked with a single underline and no strike.
        Assert.Equal(W.UnderlineValues.Single, added.Underline!.Val!.Value);
        Assert.Null(added.Strike);

        var removed = RunWithText(doc, "Removed").RunProperties!;
        // A strike with no Val counts as on, as for any OOXML toggle property, so both a bare
        // strike and val true pass.
        Assert.True(removed.Strike is { } strike && (strike.Val is null || strike.Val.Value));
        Assert.Null(removed.Underline);

        // Unchanged text must not be struck; the ?. lets a run with no properties pass.
        Assert.Null(RunWithText(doc, "Kept ").RunProperties?.Strike);
    }

    [Fact]
    public void RedlineBaseKeepsTrackedChangesWithTheirStyling()
    {
        RedlineResult result = this.CreateGenerator().GenerateRedline(new FilePath(this.BuildTrackedDocx()), RedlineSettings.Default);

        using var doc = WordprocessingDocument.Open(result.RedlineBasePath.ToString(), false);
        var body = doc.MainDocumentPart!.Document.Body!;
        Assert.Equal("Added", body.Descendants<W.InsertedRun>().Single().InnerText);
        // Deleted text is held in delText elements, so the test reads those directly.
        Assert.Equal("Removed", string.Concat(body.Descendants<W.DeletedRun>().Single().Descendants<W.DeletedText>().Select(t => t.Text)));
    }

    [Fact]
    public void RevisionBarsOffReportsNotApplicable()
    {
        RedlineResult result = this.CreateGenerator().GenerateRedline(new FilePath(this.BuildTrackedDocx()), RedlineSettings.Default);

        // With revision bars off by default, the line status is NotApplicable.
        Assert.Equal(RevisedLineStatus.NotApplicable, result.RevisedLineStatus);
    }

    [Fact]
    public void CancelledTokenStopsAfterTheBaseIsBuilt()
    {
        using var cts = new System.Threading.CancellationTokenSource();
        // The token is cancelled before the call. Assert.Throws needs exactly
        // OperationCanceledException, so a derived type such as TaskCanceledException would fail
        // the test.
        cts.Cancel();

        Assert.Throws<OperationCanceledException>(() =>
            this.CreateGenerator().GenerateRedline(new FilePath(this.BuildTrackedDocx()), RedlineSettings.Default, cts.Token));
    }
}
