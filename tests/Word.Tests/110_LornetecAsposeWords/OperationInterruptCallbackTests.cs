/*
 * Tests OperationInterruptCallback. It is handed to Aspose.Words as the progress callback for
 * loading and saving and as the layout callback, forwards each event to an IWordsProgress, and
 * checks a cancellation token. Recorder logs every forwarded event as a string, so the tests can
 * compare the exact sequence, including what happens when the token is already cancelled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Aspose.Words.Layout;
using Aspose.Words.Loading;
using Aspose.Words.Saving;
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Aspose.Words;
using Xunit;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Lornetec.Word.Tests;

public class OperationInterruptCallbackTests : IDisposable
{
    private readonly string dir = Path.Combine(Path.GetTempPath(), "aspose-callback-tests-" + Guid.NewGuid().ToString("N"));

    public OperationInterruptCallbackTests() => Directory.CreateDirectory(this.dir);

    public void Dispose() => Directory.Delete(this.dir, true);

    private sealed class Recorder : IWordsProgress
    {
        /// <summary>
        /// Events are recorded as "load x", "save x", or the layout event's enum name followed by
        /// the page index.
        /// </summary>
        public List<string> Events { get; } = new();

        public void Loading(double percent) => this.Events.Add($"load {percent}");

        public void Layout(PageLayoutEvent e, int pageIndex) => this.Events.Add($"{e} {pageIndex}");

        public void Saving(double percent) => this.Events.Add($"save {percent}");
    }

    private string BuildDocx(params string[] paragraphs)
    {
        string path = Path.Combine(this.dir, "in.docx");
        using var doc = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document);
        doc.AddMainDocumentPart().Document = new W.Document(new W.Body(paragraphs.Select(t => new W.Paragraph(new W.Run(new W.Text(t))))));
        return path;
    }

    [Fact]
    public void LoadAndSaveReportProgressAndKeepText()
    {
        var recorder = new Recorder();
        // The same callback instance serves as the progress callback for both the load and the
        // save.
        var callback = new OperationInterruptCallback(recorder, CancellationToken.None);
        string output = Path.Combine(this.dir, "out.docx");

        var doc = new global::Aspose.Words.Document(this.BuildDocx("First", "Second"), new LoadOptions { ProgressCallback = callback });
        doc.Save(output, new OoxmlSaveOptions { ProgressCallback = callback });

        // For this small document, loading and saving each report only 0 and 100; the exact-list
        // check would fail on any extra event.
        Assert.Equal(new[] { "load 0", "load 100", "save 0", "save 100" }, recorder.Events);
        using var saved = WordprocessingDocument.Open(output, false);
        Assert.Equal(new[] { "First", "Second" }, saved.MainDocumentPart!.Document.Body!.Elements<W.Paragraph>().Select(p => p.InnerText));
    }

    [Fact]
    public void LayoutEventsAreForwardedWithPageIndex()
    {
        var recorder = new Recorder();
        var doc = new global::Aspose.Words.Document(this.BuildDocx("Only page"));
        // The layout callback is set through LayoutOptions, not through LoadOptions.
        doc.LayoutOptions.Callback = new OperationInterruptCallback(recorder, CancellationToken.None);

        doc.UpdatePageLayout();

        // There is one page, so every layout event carries page index 0; the event names come from
        // the enum's ToString.
        Assert.Equal(new[] { "Progress 0", "StartingPagination 0", "PageLayoutDone 0" }, recorder.Events);
    }

    [Fact]
    public void CancelledTokenStopsLoadingBeforeProgressIsReported()
    {
        var recorder = new Recorder();
        // The token is already cancelled. Loading must throw an OperationCanceledException or a
        // derived type, and the recorder must stay empty, so the token is checked before any event
        // is forwarded.
        var callback = new OperationInterruptCallback(recorder, new CancellationToken(true));

        Assert.ThrowsAny<OperationCanceledException>(() =>
            new global::Aspose.Words.Document(this.BuildDocx("Text"), new LoadOptions { ProgressCallback = callback }));
        Assert.Empty(recorder.Events);
    }
}
