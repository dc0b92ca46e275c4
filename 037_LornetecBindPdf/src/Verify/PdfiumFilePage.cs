/*
 * Wraps one loaded PDFium page. It extracts glyphs with their page-space boxes, counts page
 * objects through nested forms, and renders the page into a managed BGRA buffer. RasterScale
 * chooses a scale, Render returns a Raster whose mapping calls back into this page, and ToUser
 * maps raster pixels back to page coordinates. The page handle must stay open while either mapping
 * is in use.
 */
using System.Runtime.InteropServices;
using Lornetec.Bind.Text;

namespace Lornetec.Bind.Pdf.Verify;

internal sealed class PdfiumFilePage : IDisposable
{
    private nint page;

    public PdfiumFilePage(nint page) => this.page = page;

    /// <summary>
    /// The largest raster side, in pixels, that <see cref="RasterScale"/> allows.
    /// </summary>
    public const int MaxRasterSidePx = 7016;

    /// <summary>Extracted glyphs with their quads.</summary>
    public List<(string Text, Quad Quad)> Glyphs()
    {
        var result = new List<(string, Quad)>();
        nint textPage = Pdfium.FPDFText_LoadPage(page);
        if (textPage == nint.Zero) return result;
        try
        {
            int count = Pdfium.FPDFText_CountChars(textPage);
            for (int i = 0; i < count; i++)
            {
                // Generated characters (line breaks PDFium invents) have no
                // glyph and no reliable box.
                if (Pdfium.FPDFText_IsGenerated(textPage, i) == 1) continue;
                if (Pdfium.FPDFText_GetCharBox(textPage, i,
                        out double l, out double r, out double b, out double t) == 0)
                {
                    continue;
                }
                // Empty or inverted boxes carry no usable area, so they are dropped.
                if (r <= l || t <= b) continue;

                // The box is already in page space, so its corners are taken as they are.
                static PdfPoint W(double x, double y) => new((float)x, (float)y);

                uint code = Pdfium.FPDFText_GetUnicode(textPage, i);
                // char.ConvertFromUtf32 throws for surrogate code points, and the range check also
                // excludes zero and values beyond Unicode, so all of those become U+FFFD. A value
                // such as 0x1F600 yields a two-char surrogate-pair string.
                string text = code is < 0xD800 or > 0xDFFF
                    && code is > 0 and <= 0x10FFFF
                        ? char.ConvertFromUtf32((int)code)
                        : "\uFFFD";
                // The corners run bottom-left, bottom-right, top-right, top-left in page space.
                result.Add((text, new Quad(
                    W(l, b), W(r, b), W(r, t), W(l, t))));
            }
        }
        finally
        {
            Pdfium.FPDFText_ClosePage(textPage);
        }
        return result;
    }

    /// <summary>Page objects, the contents of form objects included.</summary>
    public int ObjectCount()
    {
        int total = Pdfium.FPDFPage_CountObjects(page);
        int drawn = 0;
        for (int i = 0; i < total; i++)
        {
            drawn += CountObject(Pdfium.FPDFPage_GetObject(page, i));
        }
        return drawn;
    }

    /// <summary>
    /// Counts the object itself plus, recursively, everything inside a form object. A form holding
    /// three paths counts 4, so a page with that form and one other object reports 5.
    /// </summary>
    internal static int CountObject(nint obj)
    {
        int n = 1;
        if (Pdfium.FPDFPageObj_GetType(obj) == Pdfium.ObjForm)
        {
            int c = Pdfium.FPDFFormObj_CountObjects(obj);
            for (int i = 0; i < c; i++)
            {
                n += CountObject(Pdfium.FPDFFormObj_GetObject(obj, new CULong((uint)i)));
            }
        }
        return n;
    }

    /// <param name="smoothImages">Interpolate images.</param>
    public Raster Render(double scale, bool smoothImages = true)
    {
        // Multiplies the page size in points by scale, rounds up and keeps at least 1 pixel. For
        // example, a 612-point width at scale 2 gives 1224.
        int w = Math.Max(1, (int)Math.Ceiling(Pdfium.FPDF_GetPageWidthF(page) * scale));
        int h = Math.Max(1, (int)Math.Ceiling(Pdfium.FPDF_GetPageHeightF(page) * scale));
        var bgra = new byte[w * h * 4];
        unsafe
        {
            fixed (byte* p = bgra)
            {
                // The bitmap writes straight into the pinned managed array with a stride of w * 4
                // bytes, so the pixels survive FPDFBitmap_Destroy.
                nint bmp = Pdfium.FPDFBitmap_CreateEx(w, h, Pdfium.BitmapBgra, p, w * 4);
                if (bmp == nint.Zero)
                {
                    throw new InvalidOperationException("PDFium could not create a bitmap");
                }
                try
                {
                    // The new array is all zeros, which is fully transparent. An opaque white fill
                    // gives the page a paper background before drawing.
                    Pdfium.FPDFBitmap_FillRect(bmp, 0, 0, w, h, 0xFFFFFFFF);
                    Pdfium.FPDF_RenderPageBitmap(
                        bmp, page, 0, 0, w, h, rotate: 0,
                        Pdfium.RenderAnnot
                        | (smoothImages ? 0 : Pdfium.RenderNoSmoothImage));
                }
                finally
                {
                    Pdfium.FPDFBitmap_Destroy(bmp);
                }
            }
        }
        // The mapping reads this page's handle each time it is called, so it only works until the
        // page is disposed. It uses the same origin, size and zero rotation as the render.
        return new Raster(w, h, bgra,
            q =>
            {
                Pdfium.FPDF_PageToDevice(page, 0, 0, w, h, 0, q.X, q.Y, out int x, out int y);
                return (x, y);
            });
    }

    /// <summary>
    /// The scale for <paramref name="dpi"/>, reduced where needed so that the
    /// longer page side stays within <see cref="MaxRasterSidePx"/>.
    /// </summary>
    public double RasterScale(int dpi)
    {
        float longest = Math.Max(Pdfium.FPDF_GetPageWidthF(page), Pdfium.FPDF_GetPageHeightF(page));
        // PDF points are 1/72 inch, so 300 dpi gives a scale of about 4.17, while a 2384-point
        // side caps it at 7016/2384, about 2.94. Math.Max keeps a zero page size from causing a
        // division by zero.
        return Math.Min(dpi / 72.0, MaxRasterSidePx / Math.Max(1f, longest));
    }

    public (double X, double Y) ToUser(Raster raster, int x, int y)
    {
        // This inverts the raster's mapping. The raster must come from this page's Render so that
        // its width and height match the render call.
        Pdfium.FPDF_DeviceToPage(page, 0, 0, raster.Width, raster.Height, 0, x, y, out double ux, out double uy);
        return (ux, uy);
    }

    public void Dispose()
    {
        // Closes the PDFium page handle. Raster mappings and ToUser rely on this handle, so they
        // must not be used after this call.
        Pdfium.FPDF_ClosePage(page);
    }
}
