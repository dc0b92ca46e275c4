using System.IO;
using System.Linq;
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
}
