/*
 * Opens a PDF held in a managed byte array and hands out its pages. After a successful Open, the
 * array stays pinned and the PdfiumGate stays entered until Dispose releases both. A failed load
 * releases them before throwing.
 */
using System.Runtime.InteropServices;
using Lornetec.Bind.Text;

namespace Lornetec.Bind.Pdf.Verify;

internal sealed class PdfiumFile : IDisposable
{
    /// <summary>
    /// This field is not readonly because GCHandle is a struct. Calling Free on a readonly field
    /// would act on a copy and leave IsAllocated true.
    /// </summary>
    private GCHandle pin; // the managed buffer must stay pinned while PDFium reads the document
    private readonly nint doc;

    private PdfiumFile(GCHandle pin, nint doc) => (this.pin, this.doc) = (pin, doc);

    /// <summary>
    /// Open a file with PDFium (serialised by the gate).
    /// </summary>
    public static PdfiumFile Open(string path) =>
        Open(StoredFile.ReadAllBytes(path), Path.GetFileName(path));

    public static unsafe PdfiumFile Open(byte[] bytes, string name)
    {
        Pdfium.EnsureInitialised();
        PdfiumGate.Calls.Enter();
        var pin = GCHandle.Alloc(bytes, GCHandleType.Pinned);
        var doc = Pdfium.FPDF_LoadMemDocument64(
            (byte*)pin.AddrOfPinnedObject(), (nuint)bytes.Length, null);
        if (doc == nint.Zero)
        {
            var err = Pdfium.FPDF_GetLastError().Value;
            pin.Free();
            PdfiumGate.Calls.Exit();
            throw new InvalidDataException($"PDFium cannot open {name} (FPDF error {err})");
        }
        return new PdfiumFile(pin, doc);
    }

    public int PageCount => Pdfium.FPDF_GetPageCount(doc);

    public PdfiumFilePage Page(int number)
    {
        // Callers number pages from 1, and PDFium counts from 0, so page 1 loads index 0.
        var page = Pdfium.FPDF_LoadPage(doc, number - 1);
        if (page == nint.Zero)
        {
            throw new InvalidDataException($"PDFium cannot load page {number}");
        }
        return new PdfiumFilePage(page);
    }

    public void Dispose()
    {
        // A freed pin marks the document as disposed, so a second Dispose does nothing.
        if (!pin.IsAllocated) return;
        Pdfium.FPDF_CloseDocument(doc);
        pin.Free();
        PdfiumGate.Calls.Exit();
    }
}
