namespace Lornetec.CompareTool.ComparisonDisplay
{
    using System;
    using System.Drawing.Printing;
    using Lornetec.PDF.PDFium;
    using Lornetec.PDF.PDFium.Dtos;

    /// <summary>
    /// Prints the pages of a PDFium document, one PDF page per printed page, scaled to fit the
    /// printable area. The document stays owned by the caller.
    /// </summary>
    public class PDFPrintDocument : PrintDocument
    {
        private readonly PDFiumDocument document;
        private int currentPageIndex;
        private int lastPageIndex;

        public PDFPrintDocument(PDFiumDocument document)
        {
            this.document = document;
        }

        protected override void OnBeginPrint(PrintEventArgs e)
        {
            base.OnBeginPrint(e);

            // A page range chosen in the print dialog is 1-based; otherwise all pages print.
            int pageCount = document.Pages.Count;
            if (PrinterSettings.PrintRange == PrintRange.SomePages)
            {
                currentPageIndex = Math.Max(PrinterSettings.FromPage - 1, 0);
                lastPageIndex = Math.Min(PrinterSettings.ToPage - 1, pageCount - 1);
            }
            else
            {
                currentPageIndex = 0;
                lastPageIndex = pageCount - 1;
            }
        }

        protected override void OnPrintPage(PrintPageEventArgs e)
        {
            base.OnPrintPage(e);

            if (currentPageIndex > lastPageIndex)
            {
                e.HasMorePages = false;
                return;
            }

            var page = document.Pages[currentPageIndex];

            // Page bounds are in hundredths of an inch; the printer's hard margins are cut off.
            double areaWidth = e.PageBounds.Width - 2 * e.PageSettings.HardMarginX;
            double areaHeight = e.PageBounds.Height - 2 * e.PageSettings.HardMarginY;

            // PDF page sizes are in points (1/72 inch); the page keeps its aspect ratio.
            double pageWidth = page.PageSize.Width;
            double pageHeight = page.PageSize.Height;
            double scale = Math.Min(areaWidth / pageWidth, areaHeight / pageHeight);
            double width = pageWidth * scale;
            double height = pageHeight * scale;
            double left = (areaWidth - width) / 2;
            double top = (areaHeight - height) / 2;

            // Rendering goes to the printer's device context, whose units are device pixels.
            float dpiX = e.Graphics.DpiX;
            float dpiY = e.Graphics.DpiY;
            IntPtr hdc = e.Graphics.GetHdc();
            try
            {
                page.RenderToGraphics(new GraphicsRenderingParams(
                    hdc,
                    (int)(left * dpiX / 100),
                    (int)(top * dpiY / 100),
                    (int)(width * dpiX / 100),
                    (int)(height * dpiY / 100),
                    PDFiumDocument.RenderingFlags.RenderAnnotations | PDFiumDocument.RenderingFlags.OptimizeForPrinting));
            }
            finally
            {
                e.Graphics.ReleaseHdc(hdc);
            }

            currentPageIndex++;
            e.HasMorePages = currentPageIndex <= lastPageIndex;
        }
    }
}
