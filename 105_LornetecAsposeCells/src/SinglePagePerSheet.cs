using System;
using Aspose.Cells;
using Aspose.Cells.Rendering;

namespace Lornetec.Aspose.Cells;

public static class SinglePagePerSheet
{
    /// <summary>
    /// Single-page PDF output supports pages up to 200 inches or 14,400 points per side.
    /// </summary>
    public const double PdfMaxPageSideInPoints = 14400;

    /// <summary>
    /// A workbook fits along an axis only when every sheet does. A workbook with no sheets fits on
    /// both axes.
    /// </summary>
    public static PdfPageFit Measure(Workbook workbook)
    {
        var heightFits = true;
        var widthFits = true;
        foreach (Worksheet sheet in workbook.Worksheets)
        {
            var fit = FitsOnePage(sheet);
            heightFits &= fit.HeightFits;
            widthFits &= fit.WidthFits;

            // Once neither axis fits, further sheets cannot change the result
            if (!heightFits && !widthFits)
            {
                break;
            }
        }

        return new PdfPageFit(heightFits, widthFits);
    }

    public static PdfPageFit FitsOnePage(Worksheet sheet)
    {
        var size = SinglePageSizeInPoints(sheet);
        return new PdfPageFit(size.HeightPoints <= PdfMaxPageSideInPoints, size.WidthPoints <= PdfMaxPageSideInPoints);
    }

    /// <remarks>
    /// Rendered with single-page options, so <c>GetPageSizeInch(0)</c> is the complete layout size.
    /// </remarks>
    public static (double WidthPoints, double HeightPoints) SinglePageSizeInPoints(Worksheet sheet)
    {
        var measurementOptions = new ImageOrPrintOptions
        {
            OnePagePerSheet = true,
            AllColumnsInOnePagePerSheet = true,
        };

        var render = new SheetRender(sheet, measurementOptions);
        // A sheet with no pages measures 0 by 0 and therefore always fits.
        if (render.PageCount == 0)
        {
            return (0, 0);
        }

        var sizeInches = render.GetPageSizeInch(0);
        // Inches are converted to points at 72 per inch. For example, 150 × 250 inches gives
        // 10,800 × 18,000 points, so the width fits and the height does not.
        return (sizeInches[0] * 72d, sizeInches[1] * 72d);
    }
}
