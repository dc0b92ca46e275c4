/*
 * Renders charts and pictures as 300 dpi, LZW-compressed TIFF images and places each one as a
 * picture at the same anchor cell and offsets. ConvertChartsToImages replaces every chart in every
 * worksheet of a workbook with such a picture. CopyImages adds a rendered copy of each picture on
 * one worksheet to another worksheet.
 */
using Aspose.Cells;
using Aspose.Cells.Charts;
using Aspose.Cells.Drawing;
using Aspose.Cells.Rendering;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Xlsx.Redline.Comparison;

internal static class ChartComparer
{
    /// <summary>
    /// Shared by both conversions, so every image made here has the same format and resolution.
    /// </summary>
    private static readonly ImageOrPrintOptions ImageParams = new()
    {
        ImageType = ImageType.Tiff,
        HorizontalResolution = 300,
        VerticalResolution = 300,
        TiffCompression = TiffCompression.CompressionLZW
    };

    public static void ConvertChartsToImages(Workbook workbook)
    {
        workbook.Worksheets.ForEach(ConvertChartsToImages);
    }

    public static void CopyImages(Worksheet source, Worksheet dest)
    {
        foreach (Picture picture in source.Pictures)
        {
            using MemoryStream stream = new();
            picture.ToImage(stream, ImageParams);
            // The copy is anchored at the source picture's top-left cell, then given the same
            // offsets within that cell.
            int i = dest.Pictures.Add(picture.UpperLeftRow, picture.UpperLeftColumn, stream);
            Picture p = dest.Pictures[i];
            p.UpperDeltaX = picture.UpperDeltaX;
            p.UpperDeltaY = picture.UpperDeltaY;
        }
    }

    // Convert charts to pictures
    private static void ConvertChartsToImages(Worksheet worksheet)
    {
        // copy to a list first, as each converted chart is removed from the collection
        worksheet.Charts.ToList().ForEach(ConvertChartToImage);
    }

    private static void ConvertChartToImage(Chart chart)
    {
        Worksheet worksheet = chart.Worksheet;
        using MemoryStream stream = new();
        chart.ToImage(stream, ImageParams);

        ChartShape shape = chart.ChartObject;

        int index = worksheet.Pictures.Add(shape.UpperLeftRow, shape.UpperLeftColumn, stream);

        Picture addedPicture = worksheet.Pictures[index];

        addedPicture.UpperDeltaX = shape.UpperDeltaX;

        addedPicture.UpperDeltaY = shape.UpperDeltaY;

        // Charts are converted in collection order from a snapshot, so the chart just rendered is
        // the first one left and index 0 removes it.
        worksheet.Charts.RemoveAt(0);
    }
}
