/*
 * Checks the engine's Word handling end to end. A small .docx is built in memory with a creator, a
 * title, one review comment and one custom property, then scanned and cleaned through the engine
 * from the shared test support. Scanning with a policy that removes nothing must report the
 * creator, the custom property and the comments, with no issues. Cleaning with a policy that
 * removes only the author and custom property kinds must strip those and leave the title and the
 * comment in place.
 */
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.CustomProperties;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.VariantTypes;
using DocumentFormat.OpenXml.Wordprocessing;
using Lornetec.Sweeper.Engine;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Utilities.NetStandard.Files;
using Xunit;
using static Lornetec.Sweeper.Tests.EngineTestSupport;

namespace Lornetec.Sweeper.Tests;

public class DocxCleanerTests
{
    /// <summary>
    /// The caller owns the returned stream and disposes it; its position is reset so the engine
    /// reads the package from its first byte.
    /// </summary>
    private static MemoryStream MakeDocx()
    {
        var stream = new MemoryStream();
        using (var doc = WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document))
        {
            var main = doc.AddMainDocumentPart();
            main.Document = new Document(new Body(new Paragraph(new Run(new Text("Hello")))));

            var comments = main.AddNewPart<WordprocessingCommentsPart>();
            comments.Comments = new Comments(new Comment(new Paragraph(new Run(new Text("Check this"))))
            {
                Id = "1", Author = "Bob Reviewer", Initials = "BR",
            });

            doc.PackageProperties.Creator = "Alice Author";
            doc.PackageProperties.Title = "Quarterly Report";

            var custom = doc.AddCustomFilePropertiesPart();
            custom.Properties = new Properties(new CustomDocumentProperty(new VTLPWSTR("Acme Corp"))
            {
                FormatId = "{D5CDD505-2E9C-101B-9397-08002B2CF9AE}", PropertyId = 2, Name = "Client",
            });
        }

        // Disposing the document at the end of the using block writes its parts into the stream,
        // which remains usable afterwards, so only its position needs resetting.
        stream.Position = 0;
        return stream;
    }

    [Fact]
    public void Scan_reports_author_comments_and_custom_property()
    {
        using var docx = MakeDocx();

        // Removing() with no kinds preserves every kind, so the scan only reports what it finds
        // and changes nothing.
        var report = CreateEngine().Scan(ConfigWith(Removing()), (FilePath)"report.docx", docx);

        Assert.Empty(report.Issues);
        var entries = report.Entries.Select(e => e.Entry).ToList();
        // Contains relies on the entry comparing by value, so a fresh instance carrying the
        // creator set in MakeDocx is enough to match.
        Assert.Contains(new MetadataEntry.Author("Alice Author"), entries);
        Assert.Contains(new MetadataEntry.CustomProperty("Client", "Acme Corp"), entries);
        Assert.Contains(entries, e => e.Kind == MetadataKind.Comments);
        Assert.Empty(report.Issues);
    }

    [Fact]
    public void Clean_removes_chosen_metadata_and_keeps_the_rest()
    {
        using var docx = MakeDocx();

        var (sanitized, report) = CreateEngine().Clean(
            ConfigWith(Removing(MetadataKind.Author, MetadataKind.CustomProperty)), (FilePath)"report.docx", docx);

        using var result = WordprocessingDocument.Open(new MemoryStream(ReadAll(sanitized)), false);
        Assert.True(string.IsNullOrEmpty(result.PackageProperties.Creator));
        Assert.Equal("Quarterly Report", result.PackageProperties.Title);
        // The custom properties part may be dropped whole or kept without the entry; the null
        // checks fall back to an empty list, so both outcomes pass.
        var customNames = result.CustomFilePropertiesPart?.Properties?.Elements<CustomDocumentProperty>().Select(p => p.Name?.Value) ?? [];
        Assert.DoesNotContain("Client", customNames);
        // Comments were not chosen, so they stay.
        Assert.Single(result.MainDocumentPart!.WordprocessingCommentsPart!.Comments.Elements<Comment>());
        Assert.Contains(report.Entries, e => e.Entry is MetadataEntry.Author && e.Action is Engine.Policies.CleaningAction.Remove);
        Assert.Empty(report.Issues);
    }
}
