/*
 * Covers the XLSX change list: a full compare fills an EventRegistry that ChangeList.Build turns
 * into JSON, plus the HTML renderer for cell text, the no-op registry, and AggregationTransform,
 * which merges neighbouring worksheet events logged through WorksheetLog. The native diff
 * libraries are set up once per class in the static constructor.
 */
using Lornetec.BipartiteMatching;
using Lornetec.Docx.Common.Settings;
using Lornetec.Utilities.NetCore;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Xlsx.ChangeList;
using Lornetec.Xlsx.ChangeList.Events;
using Lornetec.Xlsx.ChangeList.Transforms;
using Lornetec.Xlsx.Redline;
using Xunit;

namespace Lornetec.Formats.Tests;

public sealed class XlsxChangeListTests : IDisposable
{
    // The diff and matching code calls the native string_diff library.
    static XlsxChangeListTests() => CompareNativeLibraries.Initialize(new NativeLibraryLoader());

    private readonly string _dir = System.IO.Directory.CreateTempSubdirectory("xlsx-changelist-").FullName;

    public void Dispose() => System.IO.Directory.Delete(_dir, true);

    [Fact]
    public void Build_WritesModificationForChangedCell()
    {
        var left = XlsxTestFiles.Write(_dir, "left.xlsx", ["Item", "Qty"], ["apple", 10d]);
        var right = XlsxTestFiles.Write(_dir, "right.xlsx", ["Item", "Qty"], ["apricot", 10d]);
        var registry = new EventRegistry();
        // The compare runs first to fill the registry; its redline workbook is written but not
        // checked here.
        new XlsxComparerCore((FilePath)left, (FilePath)right, new ExcelRedlineSettings(), registry,
            (FilePath)Path.Combine(_dir, "redline.xlsx")).Compare();
        var output = Path.Combine(_dir, "changes.json");

        ChangeList.Build(registry, ExcelRedlineMarkupSettings.Default, (FilePath)output);

        var json = File.ReadAllText(output);
        Assert.Contains("\"mod", json);
        Assert.Single(registry.SheetEvents.Single().Value.Events.OfType<WorksheetEvent.ModifyData>());
    }

    [Fact]
    public void ContentDiffRenderer_EncodesCellTextOnce()
    {
        // Identical text yields one plain span, with the ampersand encoded once as &amp; and not
        // again as &amp;amp;.
        Assert.Equal("<span>a &amp; b</span>", ContentDiffRenderer.ToHtml("a & b", "a & b", ExcelRedlineMarkupSettings.Default));
    }

    [Fact]
    public void Build_ReturnsNoPathForNoOpRegistry()
    {
        // This Build overload takes a temp file factory instead of an output path, and returns
        // null for the no-op registry.
        Assert.Null(ChangeList.Build(TempFileFactory.Default, NoOpEventRegistry.Instance, ExcelRedlineMarkupSettings.Default));
    }

    [Fact]
    public void Aggregation_JoinsNeighbouringRowInsertsOnly()
    {
        var registry = new WorksheetEventRegistry();
        var log = new WorksheetLog(registry);
        // Rows 2 and 3 touch and merge into RowSpan(2, 2); row 5 comes after a gap and stays
        // alone, and the column delete is of another kind and stays separate.
        log.InsertRow(2);
        log.InsertRow(3);
        log.InsertRow(5);
        log.DeleteCol(6);

        var events = AggregationTransform.Run(registry).Events;

        Assert.Equal(
            new WorksheetEvent[]
            {
                new WorksheetEvent.InsertSpan(new EditScope.RowSpan(2, 2)),
                new WorksheetEvent.InsertSpan(new EditScope.RowSpan(5)),
                new WorksheetEvent.DeleteSpan(new EditScope.ColSpan(6))
            },
            events);
    }

    [Fact]
    public void Aggregation_JoinsSideBySideCellEditsOnOneRow()
    {
        var registry = new WorksheetEventRegistry();
        var log = new WorksheetLog(registry);
        // The first two refs share their second coordinate and differ by one in the first, so they
        // merge into a range of width 2; the third has a different second coordinate and stays on
        // its own.
        log.ModifyData(new EditScope.CellRef(1, 4));
        log.ModifyData(new EditScope.CellRef(2, 4));
        log.ModifyData(new EditScope.CellRef(2, 5));

        var events = AggregationTransform.Run(registry).Events;

        Assert.Equal(
            new WorksheetEvent[]
            {
                new WorksheetEvent.ModifyData(EditScope.CellRange(new EditScope.CellRef(1, 4), width: 2)),
                new WorksheetEvent.ModifyData(EditScope.CellRange(new EditScope.CellRef(2, 5)))
            },
            events);
    }
}
