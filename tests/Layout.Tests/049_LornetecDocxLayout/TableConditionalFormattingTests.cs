/*
 * Writes a 2x2 table whose style colours first-row text red and first-column text blue, with both
 * looks switched on. It converts the table and reads each letter's fill colour back. "X" is in
 * both the first row and the first column and must come out red. "H" is only in the first row, "C"
 * only in the first column, and "Z" is in neither and is not checked.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Lornetec.DocxLayoutWrapper;
using Lornetec.Utilities.NetStandard.Files;
using UglyToad.PdfPig;
using Xunit;
using Directory = Lornetec.Utilities.NetStandard.Files.Directory;

namespace Lornetec.Layout.Tests;

public class TableConditionalFormattingTests : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "docxlayout-tblstyle-" + Guid.NewGuid().ToString("N"));

    public TableConditionalFormattingTests() => System.IO.Directory.CreateDirectory(_folder);

    public void Dispose() => System.IO.Directory.Delete(_folder, recursive: true);

    [Fact]
    public void ConvertFileToPdf_HeaderRowAndFirstColumn_CornerCellTakesTheHeaderRowFormatting()
    {
        string docx = Path.Combine(_folder, "corner.docx");
        string pdf = Path.Combine(_folder, "corner.pdf");
        WriteStyledTableDocx(docx);

        new DocxLayoutDocxToPdfConverter(new AutoHyphenationTests.NoOtherInputs(), new CustomTempFileFactory(new Directory(_folder)))
            .ConvertFileToPdf(docx, pdf);

        using var document = PdfDocument.Open(pdf);
        // ColourOf uses Single, so each checked letter must appear exactly once on the page.
        // ToRGBValues gives components from 0 to 1, so pure red is (1, 0, 0).
        var letters = document.GetPage(1).Letters;
        (double R, double G, double B) ColourOf(string value) => letters.Single(l => l.Value == value).FillColor.ToRGBValues();
        // firstRow sets red text, firstCol blue; as in Word, the header row wins in the top-left cell.
        Assert.Equal((1d, 0d, 0d), ColourOf("X"));
        // "H" and "C" each get one override alone, proving both overrides work. The red of "X"
        // therefore comes from the row winning over the column, not from the blue override being
        // dropped.
        Assert.Equal((1d, 0d, 0d), ColourOf("H"));
        Assert.Equal((0d, 0d, 1d), ColourOf("C"));
    }

    /// <summary>A 2x2 table whose style colours the first row's text red and the first column's blue, with both looks on.</summary>
    private static void WriteStyledTableDocx(string path)
    {
        using var document = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document);
        var main = document.AddMainDocumentPart();
        // The style's StyleId "CornerGrid" is what the table's TableStyle refers to. Each
        // TableStyleProperties is keyed by its Type and holds only a run colour.
        main.AddNewPart<StyleDefinitionsPart>().Styles = new Styles(
            new Style(
                new StyleName { Val = "Corner Grid" },
                new TableStyleProperties(new RunPropertiesBaseStyle(new Color { Val = "FF0000" }))
                    { Type = TableStyleOverrideValues.FirstRow },
                new TableStyleProperties(new RunPropertiesBaseStyle(new Color { Val = "0000FF" }))
                    { Type = TableStyleOverrideValues.FirstColumn })
                { Type = StyleValues.Table, StyleId = "CornerGrid" });

        // 2880 twips is 2 inches. Two cells fill the 5760-twip table width and match the two grid
        // columns.
        static TableCell Cell(string text) => new(
            new TableCellProperties(new TableCellWidth { Width = "2880", Type = TableWidthUnitValues.Dxa }),
            new Paragraph(new Run(new Text(text))));

        // NoHorizontalBand and NoVerticalBand are set, and LastRow and LastColumn are off, so only
        // the two defined overrides can colour text. The 4-inch table fits inside the 6.5-inch
        // column left by the Letter page's 1-inch margins.
        main.Document = new Document(new Body(
            new Table(
                new TableProperties(
                    new TableStyle { Val = "CornerGrid" },
                    new TableWidth { Width = "5760", Type = TableWidthUnitValues.Dxa },
                    new TableLook { FirstRow = true, FirstColumn = true, LastRow = false, LastColumn = false, NoHorizontalBand = true, NoVerticalBand = true }),
                new TableGrid(new GridColumn { Width = "2880" }, new GridColumn { Width = "2880" }),
                new TableRow(Cell("X"), Cell("H")),
                new TableRow(Cell("C"), Cell("Z"))),
            new Paragraph(),
            new SectionProperties(
                new PageSize { Width = 12240U, Height = 15840U },
                new PageMargin { Top = 1440, Right = 1440U, Bottom = 1440, Left = 1440U, Header = 720U, Footer = 720U })));
    }
}
