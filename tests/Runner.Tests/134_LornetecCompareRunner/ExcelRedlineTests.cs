using System.IO;
using Lornetec.CompareRunner.Messages;
using Lornetec.Docx.Common.Settings;
using Lornetec.Utilities.NetStandard.Files;
using Xunit;

namespace Lornetec.Runner.Tests;

[Collection(RunnerCollection.Name)]
public sealed class ExcelRedlineTests(RunnerHarness runner)
{
    [Fact(Skip = "Aspose.Cells activation reads 073's embedded third-party licence files, which are not in the project")]
    public void ExcelRedlineWritesTheRedlineWorkbookAndItsChangeList()
    {
        var left = RunnerFiles.Xlsx(runner.Folder, "left.xlsx", ["Item", "Price"], ["Chair", "40"]);
        var right = RunnerFiles.Xlsx(runner.Folder, "right.xlsx", ["Item", "Price"], ["Chair", "45"]);

        var response = runner.Run<ExcelRedlineResponse>(new ExcelRedlineRequest(RunnerHarness.NewContext())
        {
            LeftExcelFilePath = new FilePath(left),
            RightExcelFilePath = new FilePath(right),
            RedlineSettings = new ExcelRedlineSettings(),
            GenerateChangeList = true,
        });

        Assert.True(File.Exists(response.ExcelRedlineFilePath));
        Assert.NotNull(response.ExcelChangeListFilePath);
        Assert.True(File.Exists(response.ExcelChangeListFilePath));
        using var redline = DocumentFormat.OpenXml.Packaging.SpreadsheetDocument.Open(response.ExcelRedlineFilePath, false);
        var text = redline.WorkbookPart!.RootElement!.InnerText + string.Concat(System.Linq.Enumerable.Select(redline.WorkbookPart.WorksheetParts, p => p.Worksheet.InnerText))
                   + redline.WorkbookPart.SharedStringTablePart?.SharedStringTable.InnerText;
        Assert.Contains("45", text);
    }
}
