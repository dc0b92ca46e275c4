using global::Aspose.Cells;
using global::Aspose.Cells.Rendering;

namespace Lornetec.Aspose.Cells;

public readonly struct PdfPageFit(bool heightFits, bool widthFits)
{
    public bool HeightFits => heightFits;
    public bool WidthFits => widthFits;
}

public static class SinglePagePerSheet
{
    /// <summary>
    /// 14400 points is 200 inches, which is 14400 divided by 72.
    /// </summary>
    public const double PdfMaxPageSideInPoints = 14400;


    public static PdfPageFit Measure(Workbook workbook)
    {
        var heightFits = true;
        var widthFits = true;

        foreach (Worksheet worksheet in workbook.Worksheets)
        {
            var fit = FitsOnePage(worksheet);
            heightFits &= fit.HeightFits;
            widthFits &= fit.WidthFits;

            // Once both sides fail on some sheet, further sheets cannot change the result.
            if (!heightFits && !widthFits)
                break;
        }

        return new PdfPageFit(heightFits, widthFits);
    }


    public static PdfPageFit FitsOnePage(Worksheet sheet)
    {
        var (widthInPoints, heightInPoints) = SinglePageSizeInPoints(sheet);
        // The height must fit within a page side limit; other exceeding the maximum limit
        // may cause rejecting by the Acrobat, that refuses more than 200 inches on a page side.
        return new PdfPageFit(
            heightFits: heightInPoints <= PdfMaxPageSideInPoints,
            widthFits: widthInPoints <= PdfMaxPageSideInPoints);
    }


    public static (double widthInPoints, double heightInPoints) SinglePageSizeInPoints(Worksheet sheet)
    {
        var imageOrPrintOptions = new ImageOrPrintOptions
        {
            OnePagePerSheet = true,
            AllColumnsInOnePagePerSheet = true
        };

        // It is not safely to get the page size of the worksheet directly
        // because it may not be initialized.
        // Thus, check if the collapsed rows/columns fit the page height/width limit
        // by rendering the worksheet with one page per one sheet option.
        var sheetRender = new SheetRender(sheet, imageOrPrintOptions);

        // A sheet that renders no pages measures 0 by 0 and therefore counts as fitting.
        if (sheetRender.PageCount == 0)
            return (0d, 0d);

        // Only the first page is measured, because one page per sheet renders the whole sheet as a
        // single page.
        var sizeInInch = sheetRender.GetPageSizeInch(0);
        // one point is 1/72 inch.
        return (widthInPoints: sizeInInch[0] * 72d, heightInPoints: sizeInInch[1] * 72d);
    }
}
