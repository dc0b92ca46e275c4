using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Lornetec.CDiff;
using Lornetec.Docx.Compare;
using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.RedlineSideBySide;
using Lornetec.Monitoring;
using Lornetec.Monitoring.Metadata;
using Lornetec.Utilities.NetCore;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;
using Xunit;
using Directory = Lornetec.Utilities.NetStandard.Files.Directory;

namespace Lornetec.Word.Tests;

public sealed class RedlineSideBySideProjectorTests : IDisposable
{
    static RedlineSideBySideProjectorTests()
    {
        // Same wiring as CDiffModule: the diff's native library is loaded from <assembly dir>/linux.
        new NativeLibraryLoader().Initialize(typeof(SuffixAutomaton).Assembly);
    }

    private readonly string _folder = Path.Combine(Path.GetTempPath(), "redlinesbs-" + Guid.NewGuid().ToString("N"));

    public RedlineSideBySideProjectorTests() => System.IO.Directory.CreateDirectory(_folder);

    public void Dispose() => System.IO.Directory.Delete(_folder, recursive: true);

    private string WriteDocx(string name, params string[] paragraphs)
    {
        var path = Path.Combine(_folder, name);
        using (var doc = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
        {
            var main = doc.AddMainDocumentPart();
            main.Document = new Document(new Body(paragraphs.Select(text =>
                new Paragraph(new Run(new Text(text) { Space = SpaceProcessingModeValues.Preserve })))));
            main.AddNewPart<StyleDefinitionsPart>().Styles = new Styles(
                new Style(new StyleName { Val = "Normal" }) { Type = StyleValues.Paragraph, StyleId = "Normal", Default = true });
            main.AddNewPart<FootnotesPart>().Footnotes = new Footnotes(
                new Footnote(new Paragraph(new Run(new SeparatorMark()))) { Type = FootnoteEndnoteValues.Separator, Id = -1 },
                new Footnote(new Paragraph(new Run(new ContinuationSeparatorMark()))) { Type = FootnoteEndnoteValues.ContinuationSeparator, Id = 0 });
            main.AddNewPart<EndnotesPart>().Endnotes = new Endnotes(
                new Endnote(new Paragraph(new Run(new SeparatorMark()))) { Type = FootnoteEndnoteValues.Separator, Id = -1 },
                new Endnote(new Paragraph(new Run(new ContinuationSeparatorMark()))) { Type = FootnoteEndnoteValues.ContinuationSeparator, Id = 0 });
            main.AddNewPart<WordprocessingCommentsPart>().Comments = new Comments();
            main.AddNewPart<DocumentSettingsPart>().Settings = new Settings(new TrackRevisions());
        }

        return path;
    }

    private RedlineSideBySideProjector NewProjector()
    {
        var context = new TrackContext();
        var reporting = new DocxReporting(new TrackMessageUtils(context, new DeleteTrackMetadataResolver(context)));
        var temp = new CustomTempFileFactory(new Directory(_folder));
        return new RedlineSideBySideProjector(new DocxComparer(new CurrentTimeService(), reporting, temp), temp);
    }

    private DocxCompareConfig Config(DocxCompareCompatibilityMode mode = DocxCompareCompatibilityMode.None) => new()
    {
        DocxCompareCompatibilityMode = mode,
        Output = new DocxOutputOptions { RevisionFilePath = Path.Combine(_folder, "revision.docx"), RunValidation = false },
    };

    private static string Text(SideProjection side, SpanKind kind) =>
        string.Concat(side.Spans.Where(span => span.Kind == kind).Select(span => span.Text));

    [Fact]
    public void CompareAndProject_ChangedWord_DeletionOnLeftInsertionOnRight()
    {
        var left = WriteDocx("left.docx", "The quick brown fox jumps over the lazy dog.");
        var right = WriteDocx("right.docx", "The quick red fox jumps over the lazy dog.");

        var projection = NewProjector().CompareAndProject(left, right, Config());
        Console.Error.WriteLine("DBG " + string.Join(" | ", projection.Left.Spans.Select(s => s.Kind + ":" + s.Text)) + " || " + string.Join(" | ", projection.Right.Spans.Select(s => s.Kind + ":" + s.Text)) + " paras " + projection.Left.Paragraphs.Count + " src " + projection.Left.SourceParagraphs + " noid " + projection.Left.RevisionParagraphsWithoutId + " unresolved " + string.Join(",", projection.Left.UnresolvedIds));
        Console.Error.WriteLine("DBG rev " + System.IO.File.ReadAllText(projection.RevisionPath).Length);
        using (var z = System.IO.Compression.ZipFile.OpenRead(projection.LeftSourcePath)) Console.Error.WriteLine("DBG " + new StreamReader(z.GetEntry("word/document.xml").Open()).ReadToEnd());
        Assert.Contains("brown", Text(projection.Left, SpanKind.Delete));
        Assert.Contains("red", Text(projection.Right, SpanKind.Insert));
        // Each side only shows the text it has: no insertion on the left, no deletion on the right.
        Assert.Equal(string.Empty, Text(projection.Left, SpanKind.Insert));
        Assert.Equal(string.Empty, Text(projection.Right, SpanKind.Delete));
        Assert.DoesNotContain("quick", Text(projection.Left, SpanKind.Delete) + Text(projection.Right, SpanKind.Insert));
    }

    [Fact]
    public void CompareAndProject_AddedParagraph_ShowsOnlyOnRight()
    {
        var left = WriteDocx("left.docx", "First paragraph stays.");
        var right = WriteDocx("right.docx", "First paragraph stays.", "A whole new paragraph.");

        var projection = NewProjector().CompareAndProject(left, right, Config());

        Assert.Contains("new paragraph", Text(projection.Right, SpanKind.Insert));
        Assert.Equal(string.Empty, Text(projection.Left, SpanKind.Insert) + Text(projection.Left, SpanKind.Delete));
    }

    [Fact]
    public void CompareFromStampedSources_FromPdfMode_IsRefused()
    {
        var left = WriteDocx("left.docx", "Alpha.");
        var right = WriteDocx("right.docx", "Beta.");

        Assert.Throws<NotSupportedException>(() => NewProjector().CompareFromStampedSources(
            (FilePath)left, (FilePath)right, Config(DocxCompareCompatibilityMode.FromPdf)));
    }
}
