/*
 * Declares the native PDFium entry points used for verification, as source-generated LibraryImport
 * stubs bound to the library named pdfium, together with the flag and type constants passed to
 * them. Handles are plain nint values whose lifetimes the callers manage. EnsureInitialised must
 * run before a document is loaded so that FPDF_InitLibrary has already been called for the
 * process.
 */
using System.Runtime.InteropServices;

namespace Lornetec.Bind.Pdf.Verify;

internal static partial class Pdfium
{
    public const int ErrPassword = 4;
    public const int BitmapBgra = 4;
    /// <summary>
    /// Render flags are bit values that are OR-ed together into the flags argument of
    /// FPDF_RenderPageBitmap.
    /// </summary>
    public const int RenderAnnot = 0x01;
    public const int RenderLcdText = 0x02;
    public const int RenderNoSmoothImage = 0x2000;
    /// <summary>
    /// FPDFPageObj_GetType returns this type code for a form object, whose children are reached
    /// through the FPDFFormObj calls.
    /// </summary>
    public const int ObjForm = 5;

    /// <summary>
    /// Lazy in its default thread-safe mode runs FPDF_InitLibrary once, even when several threads
    /// ask for it together. The bool exists only to give Lazy a value to return.
    /// </summary>
    private static readonly Lazy<bool> Lib = new(() => { FPDF_InitLibrary(); return true; });

    [LibraryImport("pdfium")]
    private static partial void FPDF_InitLibrary();
    [LibraryImport("pdfium")]
    public static unsafe partial nint FPDF_LoadMemDocument64(byte* data, nuint size, byte* password);
    [LibraryImport("pdfium")]
    public static partial void FPDF_CloseDocument(nint doc);
    [LibraryImport("pdfium")]
    public static partial int FPDF_GetPageCount(nint doc);
    /// <summary>
    /// CULong matches C unsigned long, which is 32 bits on Windows and 64 bits on most Unix
    /// platforms, so the marshalled size follows the platform.
    /// </summary>
    [LibraryImport("pdfium")]
    public static partial CULong FPDF_GetLastError();
    [LibraryImport("pdfium")]
    public static partial nint FPDF_LoadPage(nint doc, int index);
    [LibraryImport("pdfium")]
    public static partial void FPDF_ClosePage(nint page);
    [LibraryImport("pdfium")]
    public static partial float FPDF_GetPageWidthF(nint page);
    [LibraryImport("pdfium")]
    public static partial float FPDF_GetPageHeightF(nint page);
    [LibraryImport("pdfium")]
    public static unsafe partial nint FPDFBitmap_CreateEx(int width, int height, int format, byte* firstScan, int stride);
    [LibraryImport("pdfium")]
    public static partial int FPDFBitmap_FillRect(nint bitmap, int left, int top, int width, int height, uint color);
    [LibraryImport("pdfium")]
    public static partial void FPDF_RenderPageBitmap(nint bitmap, nint page, int startX, int startY, int sizeX, int sizeY, int rotate, int flags);
    [LibraryImport("pdfium")]
    public static partial void FPDFBitmap_Destroy(nint bitmap);
    [LibraryImport("pdfium")]
    public static partial nint FPDFText_LoadPage(nint page);
    [LibraryImport("pdfium")]
    public static partial void FPDFText_ClosePage(nint textPage);
    [LibraryImport("pdfium")]
    public static partial int FPDFText_CountChars(nint textPage);
    [LibraryImport("pdfium")]
    public static partial uint FPDFText_GetUnicode(nint textPage, int index);
    [LibraryImport("pdfium")]
    public static partial int FPDFText_IsGenerated(nint textPage, int index);
    [LibraryImport("pdfium")]
    public static partial int FPDFPage_CountObjects(nint page);
    [LibraryImport("pdfium")]
    public static partial nint FPDFPage_GetObject(nint page, int index);
    [LibraryImport("pdfium")]
    public static partial int FPDFPageObj_GetType(nint obj);
    [LibraryImport("pdfium")]
    public static partial int FPDFFormObj_CountObjects(nint form);
    /// <summary>
    /// The child index is also a C unsigned long, so it is passed as CULong rather than int.
    /// </summary>
    [LibraryImport("pdfium")]
    public static partial nint FPDFFormObj_GetObject(nint form, CULong index);
    /// <summary>
    /// Both conversions take the same origin, size and rotation arguments as FPDF_RenderPageBitmap,
    /// and their results only line up with a bitmap rendered with matching arguments.
    /// </summary>
    [LibraryImport("pdfium")]
    public static partial int FPDF_DeviceToPage(nint page, int startX, int startY, int sizeX, int sizeY, int rotate, int deviceX, int deviceY, out double pageX, out double pageY);
    [LibraryImport("pdfium")]
    public static partial int FPDF_PageToDevice(nint page, int startX, int startY, int sizeX, int sizeY, int rotate, double pageX, double pageY, out int deviceX, out int deviceY);
    [LibraryImport("pdfium")]
    public static partial int FPDFText_GetCharBox(nint textPage, int index, out double left, out double right, out double bottom, out double top);
    [LibraryImport("pdfium")]
    public static partial int FPDFText_GetMatrix(nint textPage, int index, out FsMatrix matrix);

    /// <summary>
    /// Reading Value forces the lazy initialiser to run. The discard lets the expression stand as a
    /// statement.
    /// </summary>
    public static void EnsureInitialised() => _ = Lib.Value;

    /// <summary>
    /// Fields A to F mirror the order of PDFium's six-float matrix, and the struct is blittable, so
    /// FPDFText_GetMatrix can fill it directly through the out parameter.
    /// </summary>
    public struct FsMatrix
    {
        public float A;
        public float B;
        public float C;
        public float D;
        public float E;
        public float F;
    }
}
