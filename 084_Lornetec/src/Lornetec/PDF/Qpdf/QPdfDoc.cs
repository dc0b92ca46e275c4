using log4net;
using Lornetec.PDF.Qpdf.Models;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.PDF.Qpdf;

/// <summary>
/// A PDF document held by qpdf. Every object taken from it is only valid until it is disposed.
/// </summary>
public sealed class QPdfDoc : IDisposable
{
    private readonly QPdfContext _context;

    private QPdfDoc(API.HQPDFData handle)
    {
        _context = new QPdfContext(handle);
    }

    internal QPdfContext Context => _context;

    /// <summary>
    /// The version of the native qpdf library, e.g. "11.3.0".
    /// </summary>
    public static string LibraryVersion => API.GetLibraryVersion();

    /// <summary>
    /// A new document with no pages.
    /// </summary>
    public static QPdfDoc CreateEmpty() => new(API.CreateEmpty());

    public static QPdfDoc Load(FilePath path, string? password = null, ILog? log = null)
    {
        var file = (string)path;
        return Load(File.ReadAllBytes(file), password, file, log);
    }

    /// <summary>
    /// Reads the stream from its current position to its end. <paramref name="name"/> only labels
    /// qpdf's messages; qpdf's warnings about damage it repaired go to <paramref name="log"/>.
    /// </summary>
    public static QPdfDoc Load(Stream stream, string? password = null, string? name = null, ILog? log = null)
    {
        using var buffer = new MemoryStream();
        stream.CopyTo(buffer);
        return Load(buffer.ToArray(), password, name ?? "memory stream", log);
    }

    private static QPdfDoc Load(byte[] bytes, string? password, string name, ILog? log)
    {
        Action<string>? warning = log == null ? null : message => log.Warn(message);
        return new QPdfDoc(API.ReadMemory(bytes, name, password, warning));
    }

    /// <summary>
    /// The document catalog (/Root of the trailer).
    /// </summary>
    public QPdfDict Root => _context.Resolve<QPdfDict>(API.QPDF_Get_Root(_context.Handle));

    public QPdfDict Trailer => _context.Resolve<QPdfDict>(API.QPDF_Get_Trailer(_context.Handle));

    /// <summary>
    /// The document information dictionary, or null when the trailer has none.
    /// </summary>
    public QPdfDict? Info => Trailer.GetValueOrDefault<QPdfDict>("/Info");

    /// <summary>
    /// The interactive form, or null when the catalog has no /AcroForm dictionary.
    /// </summary>
    public QPdfAcroForm? AcroForm =>
        Root.TryGetValue<QPdfDict>(PdfKeys.DocumentCatalog.AcroForm, out var acroForm) ? new QPdfAcroForm(acroForm) : null;

    public int PageCount => API.QPDF_Get_Num_Pages(_context.Handle);

    /// <summary>
    /// The page at a zero-based index; an index out of range throws.
    /// </summary>
    public QPdfPage GetPage(int index) =>
        new(_context.Resolve<QPdfDict>(API.QPDF_Get_Page_N(_context.Handle, index)));

    public IEnumerable<QPdfPage> EnumeratePages()
    {
        var count = PageCount;
        for (var i = 0; i < count; i++)
        {
            yield return GetPage(i);
        }
    }

    /// <summary>
    /// The indirect object with this number and generation; qpdf gives a null object for one that
    /// does not exist.
    /// </summary>
    public QPdfObject GetObject(int id, int generation) =>
        _context.Resolve(API.QPDF_Get_Object_By_Id(_context.Handle, id, generation));

    /// <summary>
    /// Copies pages of <paramref name="source"/> to the end of this document, in the order given
    /// (zero-based indices; all pages when null). A page listed twice is added twice. The source
    /// must stay open until this document has been saved.
    /// </summary>
    public void AppendPagesFrom(QPdfDoc source, IEnumerable<int>? pages = null)
    {
        foreach (var index in pages ?? Enumerable.Range(0, source.PageCount))
        {
            var page = API.QPDF_Get_Page_N(source._context.Handle, index);
            var rc = API.QPDF_Add_Page(_context.Handle, source._context.Handle, page, 0);
            if (rc != 0)
                throw new InvalidOperationException($"qpdf_add_page failed with code {rc}");
        }
    }

    /// <summary>
    /// Starts a new page of the given size; it joins the document when the builder appends or
    /// prepends it.
    /// </summary>
    public QPdfPageBuilder NewPage(double width, double height) => new(this, width, height);

    /// <summary>
    /// Embeds a file in the document's /EmbeddedFiles name tree.
    /// </summary>
    public QPdfFileSpec EmbedFile(string fileName, byte[] bytes) =>
        new(QPdfEmbeddedFiles.BuildAndRegister(this, fileName, bytes));

    public IEnumerable<(string Name, byte[] Data, QPdfObjectId ObjectId)> EnumerateEmbeddedFiles() =>
        QPdfEmbeddedFiles.Enumerate(this);

    public IEnumerable<(string Name, QPdfDict SpecDict)> EnumerateEmbeddedFileSpecs() =>
        QPdfEmbeddedFiles.EnumerateFileSpecs(this);

    public QPdfName CreateName(string name) => _context.CreateName(name);

    public QPdfInteger CreateInteger(long value) => _context.CreateInteger(value);

    public QPdfReal CreateReal(double value) => _context.CreateReal(value);

    public QPdfString CreateString(string value) => _context.CreateString(value);

    public QPdfString CreateBinaryString(byte[] bytes) => _context.CreateBinaryString(bytes);

    public QPdfArray CreateArray() => _context.CreateArray();

    public QPdfDict CreateDict(bool indirect = false) => _context.CreateDict(indirect);

    public QPdfStream CreateStream(byte[] decodedBytes, bool indirect = true) => _context.CreateStream(decodedBytes, indirect);

    public QPdfNull Null() => _context.Null();

    /// <summary>
    /// Writes the document. Object streams are generated only when asked for; a null encryption
    /// keeps the source's encryption.
    /// </summary>
    public void Save(Stream output, bool objectStreams = false, QpdfSaveEncryption? encryption = null, bool linearize = false)
    {
        _context.Save(output, objectStreams, encryption, linearize);
    }

    /// <summary>
    /// Writes the document to a file; the file is only written once qpdf has produced the whole
    /// output.
    /// </summary>
    public void Save(FilePath path, bool objectStreams = false, QpdfSaveEncryption? encryption = null, bool linearize = false)
    {
        using var buffer = new MemoryStream();
        Save(buffer, objectStreams, encryption, linearize);
        File.WriteAllBytes((string)path, buffer.ToArray());
    }

    public void Dispose() => _context.Dispose();
}
