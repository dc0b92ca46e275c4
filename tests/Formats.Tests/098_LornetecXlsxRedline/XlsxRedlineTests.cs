/*
 * Tests the XLSX redline: XlsxComparer refuses to run unless the Aspose.Cells licence is both
 * allowed and present, and XlsxComparerCore writes a redline workbook and logs worksheet events.
 * Workbooks are written to a per-test temp directory as a header row and data rows, compared, and
 * then read back cell by cell. The settings tests show how the compare type and the per-sheet
 * change limit change what gets marked.
 */
using Lornetec.Aspose.Cells;
using Lornetec.BipartiteMatching;
using Lornetec.Docx.Common.Settings;
using Lornetec.ThirdParty.License;
using Lornetec.Utilities.NetCore;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Xlsx.ChangeList;
using Lornetec.Xlsx.ChangeList.Events;
using Lornetec.Xlsx.Redline;
using Xunit;

namespace Lornetec.Formats.Tests;

public sealed class XlsxRedlineTests : IDisposable
{
    // The diff and matching code calls the native string_diff library.
    static XlsxRedlineTests() => CompareNativeLibraries.Initialize(new NativeLibraryLoader());

    private readonly string _dir = System.IO.Directory.CreateTempSubdirectory("xlsx-redline-").FullName;

    public void Dispose() => System.IO.Directory.Delete(_dir, true);

    /// <summary>
    /// Only the Cells permission varies; every other licence is refused.
    /// </summary>
    private sealed class AccessControl(bool cells) : IThirdPartyLicenseAccessControl
    {
        public bool CanUseAsposeCellsLicense() => cells;
        public bool CanUseAsposeSlidesLicense() => false;
        public bool CanUseAsposeWordsLicense() => false;
        public bool CanUseApryseLicense() => false;
        public bool CanUseTungstenLicense() => false;
    }

    /// <summary>
    /// Only B2 differs, 10 on the left and 25 on the right; the pear row is the same on both sides.
    /// </summary>
    private (string Left, string Right) ChangedValueWorkbooks()
    {
        var left = XlsxTestFiles.Write(_dir, "left.xlsx",
            ["Item", "Qty"], ["apple", 10d], ["pear", 4d]);
        var right = XlsxTestFiles.Write(_dir, "right.xlsx",
            ["Item", "Qty"], ["apple", 25d], ["pear", 4d]);
        return (left, right);
    }

    [Fact]
    public void Compare_RefusesWhenCellsLicenceIsDenied()
    {
        var (left, right) = ChangedValueWorkbooks();
        var comparer = new XlsxComparer(new CellsActivator(new LicenseRepository(new AccessControl(false))));

        Assert.Throws<LicenseAccessDeniedException>(() => comparer.Compare((FilePath)left, (FilePath)right));
    }

    [Fact]
    public void Compare_RefusesWhenNoLicenceIsEmbedded()
    {
        var (left, right) = ChangedValueWorkbooks();
        // Access is allowed here, so this failure is a LicenseException rather than the
        // access-denied one.
        var comparer = new XlsxComparer(new CellsActivator(new LicenseRepository(new AccessControl(true))));

        Assert.Throws<LicenseException>(() => comparer.Compare((FilePath)left, (FilePath)right));
    }

    [Fact]
    public void CompareCore_MarksChangedValueAndLogsOneModification()
    {
        var (left, right) = ChangedValueWorkbooks();
        var output = Path.Combine(_dir, "redline.xlsx");
        var registry = new EventRegistry();

        new XlsxComparerCore((FilePath)left, (FilePath)right, new ExcelRedlineSettings(), registry, (FilePath)output)
            .Compare();

        // Old and new text sit side by side: "10" struck through, then "25" underlined.
        Assert.Equal("1025", XlsxTestFiles.ReadText(output, "B2"));
        var runs = XlsxTestFiles.ReadRuns(output, "B2");
        // Each run is read as (text, struck, underlined).
        Assert.Contains(("10", true, false), runs);
        Assert.Contains(("25", false, true), runs);
        // Unchanged cells keep their values.
        Assert.Equal("4", XlsxTestFiles.ReadText(output, "B3"));
        Assert.Equal("pear", XlsxTestFiles.ReadText(output, "A3"));

        var sheetEvents = Assert.Single(registry.SheetEvents).Value.Events;
        var modified = Assert.IsType<WorksheetEvent.ModifyData>(Assert.Single(sheetEvents));
        // Event coordinates are zero-based: cell B2 is CellRef(1, 1).
        Assert.Equal(new EditScope.CellRef(1, 1), modified.Range.From);
    }

    [Fact]
    public void CompareCore_InsertedRowIsLoggedAndCopied()
    {
        // fig is inserted as the third row of the right sheet, pushing pear and plum down by one.
        var left = XlsxTestFiles.Write(_dir, "left.xlsx",
            ["Item", "Qty"], ["apple", 10d], ["pear", 4d], ["plum", 7d]);
        var right = XlsxTestFiles.Write(_dir, "right.xlsx",
            ["Item", "Qty"], ["apple", 10d], ["fig", 2d], ["pear", 4d], ["plum", 7d]);
        var output = Path.Combine(_dir, "redline.xlsx");
        var registry = new EventRegistry();

        new XlsxComparerCore((FilePath)left, (FilePath)right, new ExcelRedlineSettings(), registry, (FilePath)output)
            .Compare();

        // The output follows the right-hand layout, fig at A3 and pear at A4, and the insert's
        // RowSpan(2) is zero-based, the sheet's row 3.
        Assert.Equal("fig", XlsxTestFiles.ReadText(output, "A3"));
        Assert.Equal("pear", XlsxTestFiles.ReadText(output, "A4"));
        var events = Assert.Single(registry.SheetEvents).Value.Events;
        var insert = Assert.IsType<WorksheetEvent.InsertSpan>(events.First());
        Assert.Equal(new EditScope.RowSpan(2), insert.Span);
    }

    [Fact]
    public void CompareCore_FormulasOnlyLeavesValueChangeUnmarked()
    {
        var (left, right) = ChangedValueWorkbooks();
        var output = Path.Combine(_dir, "redline.xlsx");
        var registry = new EventRegistry();
        var settings = new ExcelRedlineSettings { RedlineCompareType = ExcelRedlineCompareType.FormulasOnly };

        new XlsxComparerCore((FilePath)left, (FilePath)right, settings, registry, (FilePath)output).Compare();

        // With formulas only compared, a plain value change is not marked and the revised value is kept.
        Assert.Equal("25", XlsxTestFiles.ReadText(output, "B2"));
        // The sheet still gets an entry in SheetEvents, but that entry holds no events.
        Assert.Empty(Assert.Single(registry.SheetEvents).Value.Events);
    }

    [Fact]
    public void CompareCore_EnabledChangeLimitLeavesLaterRowsUnmarked()
    {
        var left = XlsxTestFiles.Write(_dir, "left.xlsx", ["Item", "Qty"], ["apple", 10d], ["pear", 4d]);
        // Two cells change, B2 from 10 to 25 and B3 from 4 to 9, against a limit of one edit per
        // sheet.
        var right = XlsxTestFiles.Write(_dir, "right.xlsx", ["Item", "Qty"], ["apple", 25d], ["pear", 9d]);
        var output = Path.Combine(_dir, "redline.xlsx");
        // The limit is switched on with its own flag as well as given a count.
        var settings = new ExcelRedlineSettings { IsExcelMaximumChangesPerSheetEnabled = true, MaximumCellEditsPerSheet = 1 };

        new XlsxComparerCore((FilePath)left, (FilePath)right, settings, new EventRegistry(), (FilePath)output).Compare();

        // The one allowed edit is marked; the row after it keeps the revised value unmarked.
        Assert.Equal("1025", XlsxTestFiles.ReadText(output, "B2"));
        Assert.Equal("9", XlsxTestFiles.ReadText(output, "B3"));
    }
}
