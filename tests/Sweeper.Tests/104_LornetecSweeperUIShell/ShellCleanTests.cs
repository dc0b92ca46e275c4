/*
 * Runs document.scan and document.clean through a ShellHarness with the shared sample documents,
 * reading results from the JSON responses. Each test handles one file type (docx, xlsx, pptx, pdf,
 * zip or jpeg) and checks the report for a removed author entry. It then opens the cleaned bytes
 * with the matching library to confirm the author is gone and the body text survives. The
 * collection attribute places these tests in one xUnit collection, so they do not run in parallel
 * with each other.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DocumentFormat.OpenXml.Packaging;
using Newtonsoft.Json.Linq;
using UglyToad.PdfPig;
using Xunit;
using static Lornetec.Sweeper.Tests.ShellDocuments;

namespace Lornetec.Sweeper.Tests;

/// <summary>document.scan and document.clean through the shell's handlers with the built-in Standard profile.</summary>
[Collection(ShellCollection.Name)]
public class ShellCleanTests
{
    /// <summary>
    /// Flattens the report's groups (report.entries[*].entries) and answers true if any entry has
    /// metadata.kind equal to kind and action.action equal to "remove". A missing key throws
    /// through the null-forgiving operators.
    /// </summary>
    private static bool Removed(JToken response, string kind) =>
        response["report"]!["entries"]!.SelectMany(e => e["entries"]!)
            .Any(e => (string?)e["metadata"]!["kind"] == kind && (string?)e["action"]!["action"] == "remove");

    [Fact]
    public async Task Scan_reports_the_author_title_and_comments()
    {
        using var shell = new ShellHarness();
        // Stage hands the bytes to the shell and returns a handle; the scan request names the file
        // and passes the handle's value.
        var handle = await shell.Stage("report.docx", MakeDocx());

        var scan = await shell.Query("document.scan", new { path = "report.docx", handle = handle.Value });

        var found = scan["report"]!["entries"]!.SelectMany(e => e["entries"]!).Select(e => e["metadata"]!).ToList();
        Assert.Contains(found, m => (string?)m["kind"] == "author" && (string?)m["value"] == Author);
        Assert.Contains(found, m => (string?)m["kind"] == "title");
        // The comments entry carries its own author field, so the comment author set in MakeDocx
        // must appear in the JSON.
        Assert.Contains(found, m => (string?)m["kind"] == "comments" && (string?)m["author"] == "Bob Reviewer");
        Assert.Empty(scan["report"]!["issues"]!);
    }

    [Fact]
    public async Task Clean_docx_removes_author_and_comments_and_keeps_the_preserved_title()
    {
        using var shell = new ShellHarness();

        // Under this call the assertions expect the title kept and the author and comments
        // removed. The comments part may be absent or empty, hence the null fallbacks below.
        var (response, cleaned) = await shell.Clean("report.docx", MakeDocx(), null, "title");

        Assert.True(Removed(response, "author"));
        Assert.True((bool)response["hasComments"]!);
        using var doc = WordprocessingDocument.Open(new MemoryStream(cleaned!), false);
        Assert.True(string.IsNullOrEmpty(doc.PackageProperties.Creator));
        Assert.Equal("Quarterly Report", doc.PackageProperties.Title);
        Assert.Empty(doc.MainDocumentPart!.WordprocessingCommentsPart?.Comments?.ChildElements ?? []);
        Assert.Equal(Body, doc.MainDocumentPart.Document.Body!.InnerText);
    }

    [Fact]
    public async Task Clean_xlsx_removes_the_author_and_keeps_the_cells()
    {
        using var shell = new ShellHarness();

        var (response, cleaned) = await shell.Clean("book.xlsx", MakeXlsx());

        Assert.True(Removed(response, "author"));
        using var doc = SpreadsheetDocument.Open(new MemoryStream(cleaned!), false);
        Assert.True(string.IsNullOrEmpty(doc.PackageProperties.Creator));
        // The cell text is stored inline, so the worksheet's inner text is exactly the body
        // string.
        Assert.Equal(Body, doc.WorkbookPart!.WorksheetParts.Single().Worksheet.InnerText);
    }

    [Fact]
    public async Task Clean_pptx_removes_the_author_and_keeps_the_slide_text()
    {
        using var shell = new ShellHarness();

        var (response, cleaned) = await shell.Clean("deck.pptx", MakePptx());

        Assert.True(Removed(response, "author"));
        using var doc = PresentationDocument.Open(new MemoryStream(cleaned!), false);
        Assert.True(string.IsNullOrEmpty(doc.PackageProperties.Creator));
        Assert.Equal(Body, doc.PresentationPart!.SlideParts.Single().Slide.InnerText);
    }

    [Fact]
    public async Task Clean_pdf_removes_the_author_and_keeps_the_preserved_title_and_text()
    {
        using var shell = new ShellHarness();

        var (response, cleaned) = await shell.Clean("draft.pdf", MakePdf(), null, "title");

        Assert.True(Removed(response, "author"));
        using var pdf = PdfDocument.Open(cleaned!);
        Assert.True(string.IsNullOrEmpty(pdf.Information.Author));
        Assert.Equal("Settlement Draft", pdf.Information.Title);
        Assert.Contains(Body, pdf.GetPage(1).Text);
    }

    [Fact]
    public async Task Clean_zip_cleans_the_document_inside()
    {
        using var shell = new ShellHarness();

        // The zip is cleaned as a whole, and the docx entry is pulled back out by name to check
        // that the inner document was cleaned.
        var (response, cleaned) = await shell.Clean("bundle.zip", MakeZip());

        Assert.True(Removed(response, "author"));
        using var doc = WordprocessingDocument.Open(new MemoryStream(ZipEntry(cleaned!, "inner.docx")), false);
        Assert.True(string.IsNullOrEmpty(doc.PackageProperties.Creator));
        Assert.Equal(Body, doc.MainDocumentPart!.Document.Body!.InnerText);
    }

    [Fact]
    public async Task Clean_jpeg_removes_the_artist_and_keeps_the_preserved_description()
    {
        // Null means exiftool could not run; the test then returns and passes without checking.
        var jpeg = MakeJpeg();
        if (jpeg is null)
        {
            return; // exiftool is not installed
        }

        using var shell = new ShellHarness();

        var (response, cleaned) = await shell.Clean("photo.jpg", jpeg, null, "description");

        Assert.Empty(response["report"]!["issues"]!);
        Assert.True(Removed(response, "author"));
        // ImageTags returns exiftool's Artist and ImageDescription lines. The author must be gone,
        // and the body text, stored as the description, must still be present.
        var tags = ImageTags(cleaned!);
        Assert.DoesNotContain(Author, tags);
        Assert.Contains(Body, tags);
    }
}
