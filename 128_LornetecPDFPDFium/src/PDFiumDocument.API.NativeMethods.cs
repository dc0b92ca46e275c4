/*
 * Declares the P/Invoke bindings through which PDFiumDocument calls the native pdfium library.
 * They cover loading, saving and importing documents, rendering pages and bitmaps, extracting
 * text, reading and editing annotations and bookmarks, and building path, image and text page
 * objects. Each extern is looked up in the library named pdfium on its first call. Many bind a
 * private name ending in Native to the real export through EntryPoint. Native objects come back as
 * typed handles, while the close and destroy functions take raw IntPtr values, so a handle such as
 * a document or page must stay open for every call that is given it.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Text;
using Lornetec.Ioc;
using Lornetec.Utilities.NetStandard.Disposable;
using log4net;

namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument : LockableDisposableBase
    {
        internal static partial class API
        {
            /// <summary>
            /// log4net logger shared by every member of API; it is static readonly, so it is
            /// assigned once for the whole process.
            /// </summary>
            private static readonly ILog Log;
            /// <summary>
            /// Thread-safe map from native pointer values to exceptions, so several threads can add
            /// and remove entries without an external lock; a given pointer can hold only one entry
            /// at a time.
            /// </summary>
            private static readonly ConcurrentDictionary<IntPtr, Exception> Exceptions;
            /// <summary>
            /// Selector values for the property argument of FPDFText_GetFontStringPropertyNative,
            /// each choosing which name of a font to return.
            /// </summary>
            public const int FPDFTEXT_FONT_PROPERTY_BASE_FONT_NAME = 1;
            public const int FPDFTEXT_FONT_PROPERTY_FAMILY_NAME = 2;
            public const int FPDFTEXT_FONT_PROPERTY_FACE_NAME = 3;
            public const int FPDFTEXT_FONT_PROPERTY_PDF_FONT_NAME = 4;

            /// <summary>
            /// Default bool marshalling is a 4-byte Win32 BOOL, which matches pdfium's int-sized
            /// FPDF_BOOL, so these annotation calls return false when the native side returns 0.
            /// </summary>
            [DllImport("pdfium")]
            internal static extern bool FPDFAnnot_AppendObject(HFPDFAnnotation annotation, HFPDFPageObject @object);
            
            /// <summary>
            /// Channel values come back in the range 0 to 255; colorType selects which of the
            /// annotation's colours is read.
            /// </summary>
            [DllImport("pdfium")]
            internal static extern bool FPDFAnnot_GetColor(
              HFPDFAnnotation annotation,
              uint colorType,
              out uint r,
              out uint g,
              out uint b,
              out uint a);
            
            [DllImport("pdfium")]
            internal static extern int FPDFAnnot_GetFlags(HFPDFAnnotation annotation);
            
            /// <summary>
            /// The rectangle is in page coordinates, in points.
            /// </summary>
            [DllImport("pdfium")]
            internal static extern bool FPDFAnnot_GetRect(HFPDFAnnotation annotation, out FPDF_RECTF rect);
            
            /// <summary>
            /// The object stays owned by the annotation; after changing it, FPDFAnnot_UpdateObject
            /// has to be called for the change to reach the annotation's appearance.
            /// </summary>
            [DllImport("pdfium")]
            internal static extern HFPDFPageObject FPDFAnnot_GetObject(HFPDFAnnotation annotation, int index);
            
            [DllImport("pdfium")]
            internal static extern int FPDFAnnot_GetObjectCount(HFPDFAnnotation annotation);
            
            /// <summary>
            /// Removing by index moves every later object down one place, so a loop that removes
            /// items should walk the indices from high to low.
            /// </summary>
            [DllImport("pdfium")]
            internal static extern bool FPDFAnnot_RemoveObject(HFPDFAnnotation annotation, int index);
            
            [DllImport("pdfium")]
            internal static extern bool FPDFAnnot_SetColor(
              HFPDFAnnotation annotation,
              uint colorType,
              uint r,
              uint g,
              uint b,
              uint a);
            
            [DllImport("pdfium")]
            internal static extern bool FPDFAnnot_SetFlags(HFPDFAnnotation annotation, int flags);
            
            [DllImport("pdfium")]
            internal static extern bool FPDFAnnot_SetRect(HFPDFAnnotation annotation, FPDF_RECTF rect);
            
            /// <summary>
            /// The key goes out as a single-byte ANSI string, while the value goes out as UTF-16,
            /// matching pdfium's wide-string parameter.
            /// </summary>
            [DllImport("pdfium")]
            internal static extern bool FPDFAnnot_SetStringValue(
              HFPDFAnnotation annotation,
              [MarshalAs(UnmanagedType.LPStr)] string key,
              [MarshalAs(UnmanagedType.LPWStr)] string value);
            
            [DllImport("pdfium")]
            internal static extern bool FPDFAnnot_UpdateObject(
              HFPDFAnnotation annotation,
              HFPDFPageObject @object);
            
            /// <summary>
            /// Releases only the annotation handle; the annotation itself stays on the page.
            /// </summary>
            [DllImport("pdfium")]
            internal static extern void FPDFPage_CloseAnnot(HFPDFAnnotation annotation);
            
            [DllImport("pdfium")]
            internal static extern HFPDFAnnotation FPDFPage_CreateAnnot(HFPDFPage page, int subtype);
            
            /// <summary>
            /// Index is zero-based and must be below FPDFPage_GetAnnotCount; every handle it
            /// returns needs FPDFPage_CloseAnnot.
            /// </summary>
            [DllImport("pdfium")]
            internal static extern HFPDFAnnotation FPDFPage_GetAnnot(HFPDFPage page, int index);
            
            [DllImport("pdfium")]
            internal static extern int FPDFPage_GetAnnotCount(HFPDFPage page);
            
            /// <summary>
            /// Returns -1 when the annotation is not on the given page.
            /// </summary>
            [DllImport("pdfium")]
            internal static extern int FPDFPage_GetAnnotIndex(
              HFPDFPage page,
              HFPDFAnnotation annotation);
            
            /// <summary>
            /// Later annotations shift down by one, so indices read before the removal go stale.
            /// </summary>
            [DllImport("pdfium")]
            internal static extern bool FPDFPage_RemoveAnnot(HFPDFPage page, int index);

            /// <summary>
            /// parentBookmark is a raw IntPtr rather than a bookmark handle, so IntPtr.Zero can be
            /// passed to get the first top-level bookmark of the outline.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDFBookmark_GetFirstChild", SetLastError = true)]
            private static extern HFPDFBookmark FPDFBookmark_GetFirstChildNative(HFPDFDocument document, IntPtr parentBookmark);
            
            /// <summary>
            /// Returns a handle wrapping null once the last sibling has been passed, which ends a
            /// walk over one outline level. SetLastError = true makes the runtime save the OS
            /// last-error value, readable through Marshal.GetLastWin32Error.
            /// </summary>
            [DllImport("pdfium", SetLastError = true)]
            public static extern HFPDFBookmark FPDFBookmark_GetNextSibling(HFPDFDocument hfpdfDocument, HFPDFBookmark hfpdfBookmark);
            
            /// <summary>
            /// CharSet.Unicode makes the StringBuilder travel as a UTF-16 buffer; the native return
            /// value is the title's length in bytes, including the terminator.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDFBookmark_GetTitle", CharSet = CharSet.Unicode, SetLastError = true)]
            private static extern ulong FPDFBookmark_GetTitleNative(HFPDFBookmark bookmark, StringBuilder buffer, ulong bufferLength);
            
            /// <summary>
            /// Can return a null handle when the bookmark has no explicit destination in the
            /// document.
            /// </summary>
            [DllImport("pdfium", SetLastError = true)]
            public static extern HFPDFDest FPDFBookmark_GetDest(HFPDFDocument hfpdfDocument, HFPDFBookmark hfpdfBookmark);
            
            [DllImport("pdfium", SetLastError = true)]
            public static extern int FPDFDest_GetDestPageIndex(
              HFPDFDocument hfpdfDocument,
              HFPDFDest hfpdfDest);
            
            /// <summary>
            /// Each hasXVal, hasYVal and hasZVal flag is nonzero only when the matching x, y or
            /// zoom value is present in the destination.
            /// </summary>
            [DllImport("pdfium", SetLastError = true)]
            public static extern int FPDFDest_GetLocationInPage(
              HFPDFDest hfpdfDest,
              out int hasXVal,
              out int hasYVal,
              out int hasZVal,
              out float x,
              out float y,
              out float z);
            
            /// <summary>
            /// Wide-path variant: the path is sent as UTF-16, so file names outside the ANSI code
            /// page survive, while the password stays single-byte.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDF_LoadDocumentW", SetLastError = true, ThrowOnUnmappableChar = false)]
            private static extern HFPDFDocument FPDF_LoadDocumentWNative(
              [MarshalAs(UnmanagedType.LPWStr)] string filePath,
              [MarshalAs(UnmanagedType.LPStr)] string password);
            
            /// <summary>
            /// ANSI variant: with ThrowOnUnmappableChar = false, characters that do not map to the
            /// ANSI code page are replaced rather than raising an exception, so such a path can
            /// point at the wrong file.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDF_LoadDocument", SetLastError = true, ThrowOnUnmappableChar = false)]
            private static extern HFPDFDocument FPDF_LoadDocumentNative(
              [MarshalAs(UnmanagedType.LPStr)] string filePath,
              [MarshalAs(UnmanagedType.LPStr)] string password);

            /// <summary>
            /// data is a raw pointer, so nothing is pinned or copied by the marshaller; pdfium goes
            /// on reading those bytes after the call returns, so they must stay at that address
            /// until the document is closed. size is an int, capping a buffer at 2 GB.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDF_LoadMemDocument", CharSet = CharSet.Ansi, SetLastError = true, ThrowOnUnmappableChar = false)]
            private static extern HFPDFDocument FPDF_LoadMemDocumentNative(
              IntPtr data,
              int size,
              [MarshalAs(UnmanagedType.LPStr)] string password);
            
            /// <summary>
            /// pdfium keeps reading through the file-access structure after loading, so whatever it
            /// points at has to outlive the document.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDF_LoadCustomDocument", CharSet = CharSet.Ansi, SetLastError = true, ThrowOnUnmappableChar = false)]
            private static extern HFPDFDocument FPDF_LoadCustomDocumentNative(
              [MarshalAs(UnmanagedType.LPStruct)] FPDF_FILEACCESS fileAccess,
              [MarshalAs(UnmanagedType.LPStr)] string password);
            
            /// <summary>
            /// Takes a raw IntPtr so it can be called with the pointer a handle wraps. The
            /// ReliabilityContract tells the runtime the call succeeds without corrupting state,
            /// which lets it run inside a constrained execution region.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDF_CloseDocument", PreserveSig = true)]
            [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
            private static extern void FPDF_CloseDocumentNative(IntPtr document);

            /// <summary>
            /// The version is reported times ten, so a PDF 1.7 file yields 17; returns false when
            /// no version can be read.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDF_GetFileVersion")]
            private static extern bool FPDF_GetFileVersionNative(HFPDFDocument document, out int fileVersion);
            
            /// <summary>
            /// Returns the document's permission bit field as a uint.
            /// </summary>
            [DllImport("pdfium")]
            public static extern uint FPDF_GetDocPermissions(HFPDFDocument hFPDFDocument);
            
            /// <summary>
            /// Returns -1 for a document that is not encrypted.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDF_GetSecurityHandlerRevision")]
            public static extern int FPDF_GetSecurityHandlerRevision(HFPDFDocument hFPDFDocument);
            
            [DllImport("pdfium")]
            public static extern int FPDF_GetPageCount(HFPDFDocument hFPDFDocument);


            /// <summary>
            /// Key and value both go out as single-byte ANSI strings.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDF_SetCatalogEntry", SetLastError = true)]
            private static extern int FPDF_SetCatalogEntryNative(
              HFPDFDocument document,
              [MarshalAs(UnmanagedType.LPStr)] string key,
              [MarshalAs(UnmanagedType.LPStr)] string value);

            /// <summary>
            /// pageIndex is zero-based; a null handle comes back for an index outside the page
            /// count.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDF_LoadPage", SetLastError = true)]
            private static extern HFPDFPage FPDF_LoadPageNative(HFPDFDocument document, int pageIndex);

            /// <summary>
            /// Same raw-pointer and ReliabilityContract arrangement as FPDF_CloseDocumentNative.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDF_ClosePage", PreserveSig = true)]
            [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
            private static extern void FPDF_ClosePageNative(IntPtr page);
            
            
            
            /// <summary>
            /// Always four bytes per pixel: BGRA when alpha is true, BGRx otherwise; pdfium
            /// allocates the pixel memory itself.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDFBitmap_Create", SetLastError = true)]
            private static extern HFPDFBitmap FPDFBitmap_CreateNative(int width, int height, bool alpha);
            
            /// <summary>
            /// When firstScan is nonzero, pdfium draws into that caller-owned memory, which must
            /// hold stride times height bytes and outlive the bitmap; IntPtr.Zero lets pdfium
            /// allocate.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDFBitmap_CreateEx", SetLastError = true)]
            private static extern HFPDFBitmap FPDFBitmap_CreateExNative(
              int width, int height, FPDFBitmapFormat format, IntPtr firstScan, int stride);
            
            /// <summary>
            /// color is 0xAARRGGBB, so opaque white is 0xFFFFFFFF; filling before rendering gives
            /// the page its background.
            /// </summary>
            [DllImport("pdfium")]
            public static extern void FPDFBitmap_FillRect(HFPDFBitmap hFPDFBitmap, int left, int top, int width, int height, uint color);
            
            [DllImport("pdfium")]
            public static extern FPDFBitmapFormat FPDFBitmap_GetFormat(HFPDFBitmap hFPDFBitmap);
            
            /// <summary>
            /// The buffer is owned by the bitmap and spans stride times height bytes; a 100 by 50
            /// BGRA bitmap has stride 400 and 20000 bytes. The pointer is invalid after
            /// FPDFBitmap_DestroyNative.
            /// </summary>
            [DllImport("pdfium")]
            public static extern IntPtr FPDFBitmap_GetBuffer(HFPDFBitmap hFPDFBitmap);
            
            [DllImport("pdfium")]
            public static extern int FPDFBitmap_GetWidth(HFPDFBitmap hFPDFBitmap);
            
            [DllImport("pdfium")]
            public static extern int FPDFBitmap_GetHeight(HFPDFBitmap hFPDFBitmap);
            
            /// <summary>
            /// The stride can exceed width times bytes per pixel, so rows must be walked by stride,
            /// not by width.
            /// </summary>
            [DllImport("pdfium")]
            public static extern int FPDFBitmap_GetStride(HFPDFBitmap hFPDFBitmap);

            /// <summary>
            /// Same raw-pointer and ReliabilityContract arrangement as the other destroy calls.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDFBitmap_Destroy", PreserveSig = true)]
            [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
            private static extern void FPDFBitmap_DestroyNative(IntPtr bitmap);
            
            /// <summary>
            /// hDC is a Windows device context, so this call only works where the native library
            /// provides GDI rendering.
            /// </summary>
            [DllImport("pdfium")]
            public static extern void FPDF_RenderPage(
              IntPtr hDC,
              HFPDFPage hFPDFPage,
              int startX,
              int startY,
              int sizeX,
              int sizeY,
              PageRotation pageRotation,
              RenderingFlags flags);
            
            /// <summary>
            /// The page is scaled to fill sizeX by sizeY pixels, placed at startX, startY. A 612 by
            /// 792 point page at 150 dpi gives 612 × 150 / 72 = 1275 by 1650 pixels.
            /// </summary>
            [DllImport("pdfium")]
            public static extern void FPDF_RenderPageBitmap(
              HFPDFBitmap hFPDFBitmap,
              HFPDFPage hFPDFPage,
              int startX,
              int startY,
              int sizeX,
              int sizeY,
              PageRotation pageRotation,
              RenderingFlags flags);
            
            /// <summary>
            /// The matrix maps page space to bitmap pixels, and the clipping rectangle is in bitmap
            /// pixels.
            /// </summary>
            [DllImport("pdfium")]
            public static extern void FPDF_RenderPageBitmapWithMatrix(
              HFPDFBitmap hFPDFBitmap,
              HFPDFPage hFPDFPage,
              [In] FPDF_MATRIXF transformationMatrix,
              [In] FPDF_RECTF clippingRectangle,
              RenderingFlags flags);
            
            /// <summary>
            /// Given the same start, size and rotation used to render, converts a pixel position
            /// back into page coordinates in points.
            /// </summary>
            [DllImport("pdfium")]
            public static extern void FPDF_DeviceToPage(
              IntPtr hFPDFPage,
              int startX,
              int startY,
              int sizeX,
              int sizeY,
              PageRotation pageRotation,
              int deviceX,
              int deviceY,
              out double pageX,
              out double pageY);
            
            /// <summary>
            /// Inverse of FPDF_DeviceToPage; device coordinates are rounded to whole pixels.
            /// </summary>
            [DllImport("pdfium")]
            public static extern void FPDF_PageToDevice(
              IntPtr hFPDFPage,
              int startX,
              int startY,
              int sizeX,
              int sizeY,
              PageRotation pageRotation,
              double pageX,
              double pageY,
              out int deviceX,
              out int deviceY);
            
            /// <summary>
            /// The tag is an ANSI metadata key. pdfium writes UTF-16LE text and returns the byte
            /// count including the terminator, so a call with a null buffer and length 0 gives the
            /// size to allocate.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDF_GetMetaText")]
            private static extern uint FPDF_GetMetaTextNative(
              HFPDFDocument document,
              [MarshalAs(UnmanagedType.LPStr)] string tag,
              [Out] byte[] buffer,
              uint bufferLength);
            
            /// <summary>
            /// Same byte-count and UTF-16LE convention as FPDF_GetMetaTextNative.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDF_GetPageLabel")]
            private static extern uint FPDF_GetPageLabelNative(HFPDFDocument document, int pageIndex, [Out] byte[] buffer, uint bufferLength);
            
            /// <summary>
            /// The text page is built from the loaded page, which must stay open while the text
            /// page is in use.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDFText_LoadPage", SetLastError = true)]
            private static extern HFPDFTextPage FPDFText_LoadPageNative(HFPDFPage page);

            /// <summary>
            /// Not marked with a ReliabilityContract, unlike the document, page and bitmap close
            /// calls.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDFText_ClosePage")]
            private static extern void FPDFText_ClosePageNative(IntPtr textPage);
            
            [DllImport("pdfium")]
            public static extern int FPDFText_CountChars(HFPDFTextPage hFPDFTextPage);
            
            /// <summary>
            /// Returns one UTF-16 code unit per character index.
            /// </summary>
            [DllImport("pdfium")]
            public static extern uint FPDFText_GetUnicode(HFPDFTextPage hFPDFTextPage, int characterIndex);
            
            /// <summary>
            /// The size is in points.
            /// </summary>
            [DllImport("pdfium")]
            public static extern double FPDFText_GetFontSize(HFPDFTextPage hFPDFTextPage, int characterIndex);
            
            

            /// <summary>
            /// Tolerances widen the hit area in points around x, y; the result is -1 when no
            /// character lies within it.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDFText_GetCharIndexAtPos", SetLastError = true)]
            private static extern int FPDFText_GetCharIndexAtPosNative(HFPDFTextPage textPage, double x, double y, double xTolerance, double yTolerance);

            /// <summary>
            /// pdfium writes count characters plus a terminator as UTF-16LE, so the buffer needs
            /// (count + 1) × 2 bytes; 10 characters need 22. The return value counts characters
            /// written, terminator included.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDFText_GetText")]
            private static extern int FPDFText_GetTextNative(HFPDFTextPage textPage, int startIndex, int count, [Out] byte[] buffer);
            
            /// <summary>
            /// Maps between indices of text returned by FPDFText_GetTextNative and page character
            /// indices, which can differ when pdfium adds generated characters.
            /// </summary>
            [DllImport("pdfium")]
            public static extern int FPDFText_GetCharIndexFromTextIndex(HFPDFTextPage hFPDFTextPage, int unicodeTextCharacterIndex);
            
            [DllImport("pdfium")]
            public static extern int FPDFText_GetTextIndexFromCharIndex(HFPDFTextPage hFPDFTextPage, int pageCharacterIndex);

            /// <summary>
            /// A count of -1 means every character from startIndex to the end of the page.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDFText_CountRects", SetLastError = true)]
            private static extern int FPDFText_CountRectsNative(HFPDFTextPage textPage, int startIndex, int count);
            

            /// <summary>
            /// bufferLength counts UTF-16 units, so the byte array needs twice that many bytes; the
            /// return value is the number of units the text needs.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDFText_GetBoundedText")]
            private static extern int FPDFText_GetBoundedTextNative(
              HFPDFTextPage textPage, double left, double top, double right, double bottom, [Out] byte[] buffer, int bufferLength);

            /// <summary>
            /// Creates an empty document with no pages, which pages are then added to through
            /// FPDFPage_NewNative or imported.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDF_CreateNewDocument", SetLastError = true)]
            private static extern HFPDFDocument FPDF_CreateNewDocumentNative();
            
            /// <summary>
            /// Width and height are in points of 1/72 inch, so an A4 page is about 595 by 842;
            /// pageIndex is the zero-based insert position.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDFPage_New", SetLastError = true)]
            private static extern HFPDFPage FPDFPage_NewNative(
              HFPDFDocument document, int pageIndex, double width, double height);
            
            /// <summary>
            /// Pages after pageIndex move down by one, so page handles and indices read before the
            /// call may refer to other pages afterwards.
            /// </summary>
            [DllImport("pdfium")]
            public static extern void FPDFPage_Delete(HFPDFDocument hFPDFDocument, int pageIndex);
            
            /// <summary>
            /// Rotation is in quarter turns clockwise.
            /// </summary>
            [DllImport("pdfium")]
            public static extern PageRotation FPDFPage_GetRotation(HFPDFPage hFPDFPage);
            
            [DllImport("pdfium")]
            public static extern void FPDFPage_SetRotation(
              HFPDFPage hFPDFPage,
              PageRotation pageRotation);

            /// <summary>
            /// Ownership of the object passes to the page, so it must not be destroyed afterwards;
            /// FPDFPage_GenerateContentNative writes it into the page content.
            /// </summary>
            [DllImport("pdfium")]
            private static extern void FPDFPage_InsertObject(HFPDFPage hFPDFPage, IntPtr hFPDFPageObject);
            
            [DllImport("pdfium")]
            public static extern int FPDFPage_CountObjects(HFPDFPage hFPDFPage);

            /// <summary>
            /// Returns a raw pointer owned by the page; index is zero-based and below
            /// FPDFPage_CountObjects.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDFPage_GetObject", SetLastError = true)]
            private static extern IntPtr FPDFPage_GetObjectNative(HFPDFPage page, int index);

            /// <summary>
            /// Same as FPDFPage_GetObjectNative for the children of a form object, counted by
            /// FPDFFormObj_CountObjects.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDFFormObj_GetObject", SetLastError = true)]
            private static extern IntPtr FPDFFormObj_GetObjectNative(HFPDFPageObject formObject, int index);

            /// <summary>
            /// Edits made to page objects reach the saved file only after this call regenerates the
            /// content stream.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDFPage_GenerateContent", SetLastError = true)]
            private static extern bool FPDFPage_GenerateContentNative(HFPDFPage page);
            
            [DllImport("pdfium")]
            public static extern bool FPDFPage_HasTransparency(HFPDFPage hFPDFPage);
            
            [DllImport("pdfium")]
            public static extern bool FPDFPageObj_HasTransparency(HFPDFPageObject hFPDFPageObject);

            /// <summary>
            /// Takes a raw pointer, so it accepts the IntPtr values returned by the GetObject calls
            /// directly.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDFPageObj_GetType")]
            private static extern PageObjectType FPDFPageObj_GetTypeNative(IntPtr pageObject);
            
            

            

            /// <summary>
            /// The new image object belongs to the caller until it is inserted into a page.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDFPageObj_NewImageObj", SetLastError = true)]
            private static extern HFPDFPageObject.Image FPDFPageObj_NewImageObjNative(HFPDFDocument document);

            /// <summary>
            /// The six values form the affine matrix where x' = a·x + c·y + e and y' = b·x + d·y +
            /// f; the image fills the unit square, so a = 200, d = 100, e = f = 50 draws it 200 by
            /// 100 points at (50, 50).
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDFImageObj_SetMatrix", SetLastError = true)]
            private static extern bool FPDFImageObj_SetMatrixNative(
              HFPDFPageObject.Image image, double a, double b, double c, double d, double e, double f);

            /// <summary>
            /// pages lists loaded pages whose cached copies of the image should be refreshed; it
            /// can be null with pageCount 0.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDFImageObj_SetBitmap", SetLastError = true)]
            private static extern bool FPDFImageObj_SetBitmapNative(
              [In] IntPtr[] pages, int pageCount, HFPDFPageObject.Image image, HFPDFBitmap bitmap);

            /// <summary>
            /// Returns a new bitmap that the caller must release with FPDFBitmap_DestroyNative.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDFImageObj_GetBitmap")]
            private static extern HFPDFBitmap FPDFImageObj_GetBitmapNative(HFPDFPageObject.Image image);

            /// <summary>
            /// The path starts at x, y, and segments are added with the FPDFPath calls below.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDFPageObj_CreateNewPath", SetLastError = true)]
            private static extern HFPDFPageObject.Path FPDFPageObj_CreateNewPathNative(float x, float y);

            /// <summary>
            /// Builds a closed rectangular path from its lower-left corner and its size in points.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDFPageObj_CreateNewRect", SetLastError = true)]
            private static extern HFPDFPageObject.Path FPDFPageObj_CreateNewRectNative(float x, float y, float width, float height);

            /// <summary>
            /// Channels are 0 to 255, with a as opacity.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDFPageObj_SetStrokeColor", SetLastError = true)]
            private static extern bool FPDFPageObj_SetStrokeColorNative(HFPDFPageObject.Path path, uint r, uint g, uint b, uint a);

            [DllImport("pdfium", EntryPoint = "FPDFPageObj_GetStrokeColor", SetLastError = true)]
            private static extern bool FPDFPageObj_GetStrokeColorNative(HFPDFPageObject.Path path, out uint r, out uint g, out uint b, out uint a);

            [DllImport("pdfium", EntryPoint = "FPDFPageObj_SetStrokeWidth", SetLastError = true)]
            private static extern bool FPDFPageObj_SetStrokeWidthNative(HFPDFPageObject.Path path, float width);
            
            [DllImport("pdfium")]
            public static extern void FPDFPageObj_SetLineJoin(
              HFPDFPageObject.Path hFPDFPageObjectPath,
              PathConstants.LineJoin lineJoin);
            
            [DllImport("pdfium")]
            public static extern void FPDFPageObj_SetLineCap(
              HFPDFPageObject.Path hFPDFPageObjectPath,
              PathConstants.LineCap lineCap);

            [DllImport("pdfium", EntryPoint = "FPDFPageObj_SetFillColor", SetLastError = true)]
            private static extern bool FPDFPageObj_SetFillColorNative(HFPDFPageObject.Path path, uint r, uint g, uint b, uint a);

            [DllImport("pdfium", EntryPoint = "FPDFPageObj_GetFillColor", SetLastError = true)]
            private static extern bool FPDFPageObj_GetFillColorNative(HFPDFPageObject.Path path, out uint r, out uint g, out uint b, out uint a);

            /// <summary>
            /// These segment calls extend the path from its current point, in the order they are
            /// made.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDFPath_MoveTo", SetLastError = true)]
            private static extern bool FPDFPath_MoveToNative(HFPDFPageObject.Path path, float x, float y);

            [DllImport("pdfium", EntryPoint = "FPDFPath_LineTo", SetLastError = true)]
            private static extern bool FPDFPath_LineToNative(HFPDFPageObject.Path path, float x, float y);

            [DllImport("pdfium", EntryPoint = "FPDFPath_BezierTo", SetLastError = true)]
            private static extern bool FPDFPath_BezierToNative(
              HFPDFPageObject.Path path, float x1, float y1, float x2, float y2, float x3, float y3);

            [DllImport("pdfium", EntryPoint = "FPDFPath_Close", SetLastError = true)]
            private static extern bool FPDFPath_CloseNative(HFPDFPageObject.Path path);

            /// <summary>
            /// Without a fill mode other than none or stroke set to true, the path is invisible
            /// when rendered.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDFPath_SetDrawMode", SetLastError = true)]
            private static extern bool FPDFPath_SetDrawModeNative(HFPDFPageObject.Path path, PathConstants.FillMode fillMode, bool stroke);

            /// <summary>
            /// cid selects loading as a CID font, used for large character sets; the byte array is
            /// pinned only for the duration of the call.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDFText_LoadFont", SetLastError = true)]
            private static extern HFPDFFont FPDFText_LoadFontNative(
              HFPDFDocument document,
              [In] byte[] data,
              uint size,
              FontType fontType,
              bool cid);

            /// <summary>
            /// Same raw-pointer and ReliabilityContract arrangement as the other close calls.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDFFont_Close", PreserveSig = true)]
            [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
            private static extern void FPDFFont_CloseNative(IntPtr font);
            
            /// <summary>
            /// fontName is sent as ANSI and names one of the standard PDF fonts.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDFPageObj_NewTextObj", SetLastError = true, ThrowOnUnmappableChar = false)]
            private static extern HFPDFPageObject.Text FPDFPageObj_NewTextObjNative(
              HFPDFDocument document, [MarshalAs(UnmanagedType.LPStr)] string fontName, float fontSize);

            [DllImport("pdfium", EntryPoint = "FPDFPageObj_CreateTextObj", SetLastError = true, ThrowOnUnmappableChar = false)]
            private static extern HFPDFPageObject.Text FPDFPageObj_CreateTextObjNative(HFPDFDocument document, HFPDFFont font, float fontSize);
            
            /// <summary>
            /// The text goes out as UTF-16.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDFText_SetText", SetLastError = true)]
            private static extern bool FPDFText_SetTextNative(HFPDFPageObject.Text textObject, [MarshalAs(UnmanagedType.LPWStr)] string text);
            
            [DllImport("pdfium")]
            public static extern int FPDFFormObj_CountObjects(HFPDFPageObject hFPDFFormObj);

            /// <summary>
            /// Binds the same export as the three typed matrix readers below, taking the untyped
            /// page-object handle.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDFPageObj_GetMatrix")]
            private static extern int FPDFPageObj_GetMatrixNative(HFPDFPageObject pageObject, FPDF_MATRIXF matrix);

            [DllImport("pdfium", EntryPoint = "FPDFPageObj_Destroy")]
            private static extern void FPDFPageObj_DestroyNative(IntPtr pageObject);

            /// <summary>
            /// Returns false when the page has no box of that kind; values are in points.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDFPage_GetMediaBox")]
            private static extern bool FPDFPage_GetMediaBoxNative(HFPDFPage page, out float left, out float bottom, out float right, out float top);

            [DllImport("pdfium", EntryPoint = "FPDFPage_GetCropBox")]
            private static extern bool FPDFPage_GetCropBoxNative(HFPDFPage page, out float left, out float bottom, out float right, out float top);

            /// <summary>
            /// The coordinates are in points, in the order left, bottom, right, top.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDFPage_SetMediaBox")]
            private static extern void FPDFPage_SetMediaBoxNative(HFPDFPage page, float left, float bottom, float right, float top);

            [DllImport("pdfium", EntryPoint = "FPDFPage_SetCropBox")]
            private static extern void FPDFPage_SetCropBoxNative(HFPDFPage page, float left, float bottom, float right, float top);
            
            /// <summary>
            /// The clip rectangle is applied after the matrix.
            /// </summary>
            [DllImport("pdfium")]
            public static extern bool FPDFPage_TransformWithClip(
              HFPDFPage hFPDFPage,
              [In] FPDF_MATRIXF matrix,
              [In] FPDF_RECTF clipRectangle);
            
            /// <summary>
            /// Same six-value affine matrix layout as FPDFImageObj_SetMatrixNative, applied to the
            /// object's clip path.
            /// </summary>
            [DllImport("pdfium")]
            public static extern void FPDFPageObj_TransformClipPath(
              HFPDFPageObject hFPDFPageObject,
              double a,
              double b,
              double c,
              double d,
              double e,
              double f);

            [DllImport("pdfium")]
            public static extern HFPDFClipPath FPDF_CreateClipPath(float left, float bottom, float right, float top);

            /// <summary>
            /// Frees a clip path made by FPDF_CreateClipPath and takes the raw pointer.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDF_DestroyClipPath")]
            private static extern void FPDF_DestroyClipPathNative(IntPtr clipPath);
            
            [DllImport("pdfium")]
            public static extern void FPDFPage_InsertClipPath(
              HFPDFPage hFPDFPage,
              HFPDFClipPath hFPDFClipPath);

            /// <summary>
            /// pageRanges uses one-based pages such as "1,3,5-7", and null imports every page;
            /// insertIndex is the zero-based position in the destination.
            /// </summary>
            [DllImport("pdfium", SetLastError = true)]
            private static extern bool FPDF_ImportPages(
              HFPDFDocument destinationHFPDFDocument,
              HFPDFDocument sourceHFPDFDocument,
              [MarshalAs(UnmanagedType.LPStr)] string pageRanges,
              int insertIndex);
            
            /// <summary>
            /// Both range strings go out as ANSI and use the same one-based range syntax.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDF_ImportPagesInterleaved", SetLastError = true)]
            private static extern bool FPDF_ImportPagesInterleavedNative(
              HFPDFDocument destinationDocument,
              HFPDFDocument sourceDocument,
              [MarshalAs(UnmanagedType.LPStr)] string pageRanges,
              [MarshalAs(UnmanagedType.LPStr)] string interleavedPageRanges);
            
            [DllImport("pdfium", EntryPoint = "FPDF_CopyViewerPreferences", SetLastError = true)]
            private static extern bool FPDF_CopyViewerPreferencesNative(HFPDFDocument destinationDocument, HFPDFDocument sourceDocument);
            
            /// <summary>
            /// Writes through the FileWrite object; saveOptions chooses incremental or full saving.
            /// </summary>
            [DllImport("pdfium", SetLastError = true)]
            private static extern bool FPDF_SaveAsCopy(
              HFPDFDocument hFPDFDocument,
              [MarshalAs(UnmanagedType.LPStruct)] FileWrite fileWrite,
              SaveOptions saveOptions);
            
            /// <summary>
            /// pdfFileVersion uses the same times-ten form as FPDF_GetFileVersionNative, so 17
            /// writes a PDF 1.7 header.
            /// </summary>
            [DllImport("pdfium", SetLastError = true)]
            private static extern bool FPDF_SaveWithVersion(
              HFPDFDocument hFPDFDocument,
              [MarshalAs(UnmanagedType.LPStruct)] FileWrite fileWrite,
              SaveOptions saveOptions,
              int pdfFileVersion);

            /// <summary>
            /// The array must hold at least count entries, since the native side receives no
            /// length.
            /// </summary>
            [DllImport("pdfium", SetLastError = true)]
            private static extern bool FPDFText_GetCharInfo(
              HFPDFTextPage hFPDFTextPage,
              int startIndex,
              int count,
              [Out] FPDF_EXT_CHARINFO[] characterInformation);

            [DllImport("pdfium", SetLastError = true)]
            private static extern bool FPDFText_GetExtendedFontMetrics(
              HFPDFTextPage hFPDFTextPage,
              int fontId,
              ref FPDF_EXT_FONT_METRICS fontInfo);
            
            /// <summary>
            /// No CharSet is set, so the default ANSI marshalling applies and the StringBuilder
            /// comes back as single-byte text; property takes one of the FPDFTEXT_FONT_PROPERTY
            /// values.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDFText_GetFontStringProperty", SetLastError = true)]
            private static extern uint FPDFText_GetFontStringPropertyNative(
              HFPDFTextPage textPage,
              int fontId,
              int property,
              StringBuilder buffer,
              uint bufferLength);
            
            /// <summary>
            /// CharSet.Unicode sends the string as UTF-16.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDFText_GetStringWidth", SetLastError = true, CharSet = CharSet.Unicode)]
            private static extern uint FPDFText_GetStringWidthNative(HFPDFTextPage textPage, int fontId, string text);

            [DllImport("pdfium", EntryPoint = "FPDFPageObj_GetBlendMode")]
            private static extern int FPDFPageObj_GetBlendModeNative(HFPDFPageObject pageObject, int bufferLength, [Out] byte[] buffer);

            /// <summary>
            /// Three declarations bind the same export with different first-parameter types, so
            /// each typed handle can be passed without conversion.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDFPageObj_GetMatrix", SetLastError = true)]
            private static extern bool FPDFPath_GetMatrixNative(HFPDFPageObject.Path path, [Out] FPDF_MATRIXF matrix);

            [DllImport("pdfium", EntryPoint = "FPDFPageObj_GetMatrix", SetLastError = true)]
            private static extern bool FPDFText_GetMatrixNative(HFPDFPageObject.Text textObject, [Out] FPDF_MATRIXF matrix);

            [DllImport("pdfium", EntryPoint = "FPDFPageObj_GetMatrix", SetLastError = true)]
            private static extern bool FPDFImageObj_GetMatrixNative(HFPDFPageObject.Image image, [Out] FPDF_MATRIXF matrix);

            /// <summary>
            /// These three entry points carry a "_Lornetec" suffix, so they resolve only against a
            /// pdfium build that exports them. DllImport binds lazily, so a stock pdfium raises
            /// EntryPointNotFoundException on the first call, not at load time.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDFPath_SetMatrix_Lornetec", SetLastError = true)]
            private static extern bool FPDFPath_SetMatrixNative(HFPDFPageObject.Path path, FPDF_MATRIXF matrix);

            /// <summary>
            /// Same suffixed-export requirement as the path variant above it, for text objects.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDFText_SetMatrix_Lornetec", SetLastError = true)]
            private static extern bool FPDFText_SetMatrixNative(HFPDFPageObject.Text textObject, FPDF_MATRIXF matrix);

            /// <summary>
            /// Unlike FPDFImageObj_SetMatrixNative, this takes the whole matrix structure rather
            /// than six doubles.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDFImageObj_SetMatrix_Lornetec", SetLastError = true)]
            private static extern bool FPDFImageObj_SetMatrixExactNative(HFPDFPageObject.Image image, FPDF_MATRIXF matrix);

            /// <summary>
            /// The point array given to FPDFPath_GetPointsNative has to be sized from this count,
            /// since that call receives no length.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDFPath_GetPointCount")]
            private static extern int FPDFPath_GetPointCountNative(HFPDFPageObject.Path path);
            
            [DllImport("pdfium", EntryPoint = "FPDFPath_GetPoints", SetLastError = true)]
            private static extern bool FPDFPath_GetPointsNative(HFPDFPageObject.Path path, [Out] FPDF_PATH_POINT[] points);

            [DllImport("pdfium", EntryPoint = "FPDFPath_GetFillMode")]
            private static extern PathConstants.FillMode FPDFPath_GetFillModeNative(HFPDFPageObject.Path path);

            [DllImport("pdfium", EntryPoint = "FPDFPath_GetStrokeEnabled")]
            private static extern bool FPDFPath_GetStrokeEnabledNative(HFPDFPageObject.Path path);

            [DllImport("pdfium", EntryPoint = "FPDFPath_GetLineWidth")]
            private static extern float FPDFPath_GetLineWidthNative(HFPDFPageObject.Path path);

            [DllImport("pdfium", EntryPoint = "FPDFPath_GetLineCap")]
            private static extern PathConstants.LineCap FPDFPath_GetLineCapNative(HFPDFPageObject.Path path);

            [DllImport("pdfium", EntryPoint = "FPDFPath_GetLineJoin")]
            private static extern PathConstants.LineJoin FPDFPath_GetLineJoinNative(HFPDFPageObject.Path path);

            [DllImport("pdfium")]
            public static extern int FPDFPage_IsolateGraphicState(HFPDFPage hFPDFPage);

            /// <summary>
            /// The returned font is the handle type that FPDF_GetGlyphCharBoxNative requires.
            /// </summary>
            [DllImport("pdfium", SetLastError = true)]
            public static extern HUnownedFPDFFont FPDFPage_GetFontFromCharIndex(HFPDFTextPage hFpdfTextPage, int index);
            
            /// <summary>
            /// The box comes back in whole units through the four out values.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDF_GetGlyphCharBox", SetLastError = true)]
            private static extern int FPDF_GetGlyphCharBoxNative(
              HUnownedFPDFFont font,
              char character, out int left, out int bottom, out int right,
              out int top);

            /// <summary>
            /// These take and return nothing, so they act on library-wide native state rather than
            /// on any handle.
            /// </summary>
            [DllImport("pdfium", EntryPoint = "FPDF_AddRef")]
            private static extern void FPDF_AddRefNative();
            
            [DllImport("pdfium", EntryPoint = "FPDF_Release")]
            private static extern void FPDF_ReleaseNative();
        }
    }
}
