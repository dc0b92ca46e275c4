/*
 * Tests spreadsheet cleaning. A workbook with one sheet named Data, a numeric cell, a creator and
 * a title is built in memory, then scanned and cleaned through the engine. One test checks that
 * the creator is removed while the title and the sheet survive. The other adds a custom XML part
 * under the workbook part and checks that cleaning that kind drops the part and reports the
 * removal.
 */
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Lornetec.Sweeper.Engine;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Utilities.NetStandard.Files;
using Xunit;
using static Lornetec.Sweeper.Tests.EngineTestSupport;

namespace Lornetec.Sweeper.Tests;

public class XlsxCleanerTests
{
    private static MemoryStream MakeXlsx()
    {
        var stream = new MemoryStream();
        using (var doc = SpreadsheetDocument.Create(stream, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
        {
            var workbook = doc.AddWorkbookPart();
            workbook.Workbook = new Workbook();
            var sheet = workbook.AddNewPart<WorksheetPart>();
            sheet.Worksheet = new Worksheet(new SheetData(new Row(new Cell { CellValue = new CellValue("1"), DataType = CellValues.Number }) { RowIndex = 1 }));
            // The sheet is tied to the workbook by the relationship id of its part; the clean test
            // later expects this one entry, still named Data.
            workbook.Workbook.AppendChild(new Sheets(new Sheet { Id = workbook.GetIdOfPart(sheet), SheetId = 1, Name = "Data" }));
            doc.PackageProperties.Creator = "Carol Accountant";
            doc.PackageProperties.Title = "Budget";
        }

        stream.Position = 0;
        return stream;
    }

    [Fact]
    public void Clean_removes_author_and_keeps_title()
    {
        using var xlsx = MakeXlsx();
        var engine = CreateEngine();

        var scan = engine.Scan(ConfigWith(Removing()), (FilePath)"budget.xlsx", xlsx);
        Assert.Contains(new MetadataEntry.Author("Carol Accountant"), scan.Entries.Select(e => e.Entry));

        // The scan read the stream to its end, so it is rewound before Clean reads the same bytes.
        xlsx.Position = 0;
        var (sanitized, report) = engine.Clean(ConfigWith(Removing(MetadataKind.Author)), (FilePath)"budget.xlsx", xlsx);

        using var result = SpreadsheetDocument.Open(new MemoryStream(ReadAll(sanitized)), false);
        Assert.True(string.IsNullOrEmpty(result.PackageProperties.Creator));
        Assert.Equal("Budget", result.PackageProperties.Title);
        Assert.Equal("Data", result.WorkbookPart!.Workbook.Sheets!.Elements<Sheet>().Single().Name!.Value);
        Assert.Empty(report.Issues);
    }

    [Fact]
    public void Clean_removes_custom_xml_held_by_the_workbook()
    {
        using var xlsx = MakeXlsx();
        using (var doc = SpreadsheetDocument.Open(xlsx, true))
        {
            var custom = doc.WorkbookPart!.AddCustomXmlPart(CustomXmlPartType.CustomXml);
            // The writer is declared inside the document's block, so it is disposed first. Its
            // text therefore reaches the part before the package is saved back into the stream at
            // the end of the block.
            using var writer = new StreamWriter(custom.GetStream(FileMode.Create));
            writer.Write("<client>Acme Corp</client>");
        }

        xlsx.Position = 0;
        var (sanitized, report) = CreateEngine().Clean(ConfigWith(Removing(MetadataKind.CustomXml)), (FilePath)"budget.xlsx", xlsx);

        using var result = SpreadsheetDocument.Open(new MemoryStream(ReadAll(sanitized)), false);
        Assert.Empty(result.WorkbookPart!.CustomXmlParts);
        Assert.Contains(report.Entries, e => e.Entry is MetadataEntry.CustomXml && e.Action is Engine.Policies.CleaningAction.Remove);
    }
}
