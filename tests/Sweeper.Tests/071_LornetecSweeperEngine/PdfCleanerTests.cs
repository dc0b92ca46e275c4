/*
 * Tests PDF cleaning through the engine. A one-page PDF built with PdfPig carries a title and an
 * author in its info dictionary. The tests check that a scan reports both, and that cleaning the
 * author kind empties the author while the title and page text stay. A third test hand-writes a
 * PDF whose embedded-files name tree has a node whose kids point back at its parent. It expects
 * cleaning attachments to finish without issues and to report the attachment removed.
 */
using System.IO;
using System.Linq;
using System.Text;
using Lornetec.Sweeper.Engine;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Utilities.NetStandard.Files;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;
using static Lornetec.Sweeper.Tests.EngineTestSupport;

namespace Lornetec.Sweeper.Tests;

public class PdfCleanerTests
{
    private static MemoryStream MakePdf()
    {
        var builder = new PdfDocumentBuilder();
        builder.DocumentInformation.Title = "Settlement Draft";
        builder.DocumentInformation.Author = "Erin Counsel";
        var font = builder.AddStandard14Font(Standard14Font.Helvetica);
        builder.AddPage(PageSize.A4).AddText("Confidential", 12, new UglyToad.PdfPig.Core.PdfPoint(50, 700), font);
        return new MemoryStream(builder.Build());
    }

    [Fact]
    public void Scan_reports_the_info_dictionary()
    {
        using var pdf = MakePdf();

        var report = CreateEngine().Scan(ConfigWith(Removing()), (FilePath)"draft.pdf", pdf);

        var entries = report.Entries.Select(e => e.Entry).ToList();
        Assert.Contains(new MetadataEntry.Author("Erin Counsel"), entries);
        Assert.Contains(new MetadataEntry.Title("Settlement Draft"), entries);
    }

    [Fact]
    public void Clean_removes_author_and_keeps_title()
    {
        using var pdf = MakePdf();

        var (sanitized, report) = CreateEngine().Clean(ConfigWith(Removing(MetadataKind.Author)), (FilePath)"draft.pdf", pdf);

        using var result = PdfDocument.Open(ReadAll(sanitized));
        Assert.True(string.IsNullOrEmpty(result.Information.Author));
        Assert.Equal("Settlement Draft", result.Information.Title);
        Assert.Contains("Confidential", result.GetPage(1).Text);
        Assert.Contains(report.Entries, e => e.Entry is MetadataEntry.Author && e.Action is Engine.Policies.CleaningAction.Remove);
    }

    [Fact]
    public void Clean_removes_attachments_from_a_name_tree_whose_kids_loop_back()
    {
        // Object n is objects[n - 1]. Node 7's /Kids points back at its parent 6; leaf 8 holds
        // the one attachment.
        string[] objects =
        [
            "<< /Type /Catalog /Pages 2 0 R /Names << /EmbeddedFiles 6 0 R >> >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << >> >>",
            "<< /Type /EmbeddedFile /Length 5 >>\nstream\nhello\nendstream",
            "<< /Type /Filespec /F (notes.txt) /EF << /F 4 0 R >> >>",
            "<< /Kids [7 0 R 8 0 R] >>",
            "<< /Kids [6 0 R] >>",
            "<< /Names [(notes.txt) 5 0 R] >>",
        ];
        // Each xref entry records the offset of its object before that object is appended, and
        // ASCII text makes character counts equal byte counts. The header is 9 characters, so
        // object 1 is recorded at 0000000009.
        var pdf = new StringBuilder("%PDF-1.4\n");
        // Entry 0 is the free head of the list, so the section covers objects.Length + 1 = 9
        // object numbers, matching /Size in the trailer.
        var xref = new StringBuilder($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
        for (int i = 0; i < objects.Length; i++)
        {
            xref.Append($"{pdf.Length:D10} 00000 n \n");
            pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }

        // The interpolated string is built before Append runs, so startxref receives pdf.Length as
        // it stands, which is exactly the offset where the xref text begins.
        pdf.Append($"{xref}trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{pdf.Length}\n%%EOF\n");
        using var source = new MemoryStream(Encoding.ASCII.GetBytes(pdf.ToString()));

        // Only the report matters here; the cleaned bytes are discarded.
        var (_, report) = CreateEngine().Clean(ConfigWith(Removing(MetadataKind.AttachedFiles)), (FilePath)"looped.pdf", source);

        Assert.Empty(report.Issues);
        Assert.Contains(report.Entries, e => e.Entry is MetadataEntry.AttachedFiles && e.Action is Engine.Policies.CleaningAction.Remove);
    }
}
