using System.Text;
using System.Globalization;
using Lornetec.Utilities.NetStandard.Extensions;


namespace Lornetec.PDF.Qpdf;


internal partial class QPdfContext : IDisposable
{
    private readonly object _lock;
    private readonly API.HQPDFData _handle;
    public API.HQPDFData Handle => _handle;

    // A context for a QPdfDoc, with doc_handle being the qpdf_doc.
    public QPdfContext(API.HQPDFData handle)
    {
        _lock = new object();
        _handle = handle;

        _guardedContentPages = new();
    }

    public void Dispose()
    {
        // An invalid handle is skipped, so disposing twice or disposing a context built on an
        // invalid handle does nothing.
        if (Handle.IsInvalid) { return; }

        Handle.Dispose();
    }

    internal QPdfObject Resolve(QPdfRef obj)
    {
        // Be careful when calling over using API methods here to not accidentally
        // take a reference to obj, otherwise we will cause a reference cycle and
        // the associated handle will never get cleaned up.
        return API.QPDF_OH_Get_Type_Code(Handle, obj.Id) switch
        {
            API.qpdf_object_type_e.ot_null => new QPdfNull(obj, this),
            API.qpdf_object_type_e.ot_name => new QPdfName(obj, this),
            API.qpdf_object_type_e.ot_string => new QPdfString(obj, this),
            API.qpdf_object_type_e.ot_array => new QPdfArray(obj, this),
            API.qpdf_object_type_e.ot_dictionary => new QPdfDict(obj, this),
            API.qpdf_object_type_e.ot_stream => new QPdfStream(obj, this),
            API.qpdf_object_type_e.ot_integer => new QPdfInteger(obj, this),
            API.qpdf_object_type_e.ot_real => new QPdfReal(obj, this),
            API.qpdf_object_type_e.ot_unresolved
            or API.qpdf_object_type_e.ot_destroyed
            or API.qpdf_object_type_e.ot_reference
                => new QPdfObjectInternal(obj, this),

            API.qpdf_object_type_e.ot_boolean or _ => new QPdfOtherObject(obj, this),
        };
    }

    /// <summary>
    /// Resolves by type code, so a caller asking for the wrong wrapper gets an InvalidCastException
    /// naming both the expected and actual types.
    /// </summary>
    internal T Resolve<T>(int oh)
        where T : QPdfObject
    {
        var @ref = new QPdfRef(oh);
        var obj = Resolve(@ref);

        if (obj is T oT) return oT;
        throw new InvalidCastException($"Expected object of type {typeof(T).Name}, got {obj.GetType().Name} instead");
    }

    public QPdfNull Null()
    {
        var handle = API.QPDF_OH_New_Null(Handle);
        return new((QPdfRef)handle, this);
    }

    public QPdfArray CreateArray()
    {
        var handle = API.QPDF_OH_New_Array(Handle);
        return new((QPdfRef)handle, this);
    }

    public QPdfDict CreateDict(bool indirect=false)
    {
        var handle = API.QPDF_OH_New_Dictionary(Handle);
        // Indirect dictionaries are registered as document objects, so several parents can refer
        // to the same dictionary.
        if (indirect) { handle = API.QPDF_Make_Indirect_Object(Handle, handle); }

        return new((QPdfRef)handle, this);
    }

    public QPdfName CreateName(string name)
    {
        // Names must include the leading slash, for example "/Type"; null or empty input is
        // rejected before reaching the native call.
        if (name.IsNullOrEmpty() || name[0] != '/')
            throw new ArgumentException("expected the name to start with a forward slash", nameof(name));

        var handle = API.QPDF_OH_New_Name(Handle, name);
        return new((QPdfRef)handle, this);
    }

    public QPdfInteger CreateInteger(long value)
    {
        var handle = API.QPDF_OH_New_Integer(Handle, value);
        return new((QPdfRef)handle, this);
    }

    public QPdfReal CreateReal(double value)
    {
        // The invariant culture keeps a dot as the decimal separator, so 1.5 becomes "1.5" rather
        // than "1,5" under a comma locale.
        var s = value.ToString("0.###############", CultureInfo.InvariantCulture);
        var handle = API.QPDF_OH_New_Real_From_String(Handle, s);
        return new((QPdfRef)handle, this);
    }

    /// <summary>
    /// Create a string, encoding it using as PDFDocEncoding if possible
    /// or UTF-16BE otherwise.
    /// </summary>
    public QPdfString CreateString(string value)
    {
        var handle = API.QPDF_OH_New_String(Handle, value);
        return new((QPdfRef)handle, this);
    }

    /// <summary>
    /// Create a binary string, stored as provided, which is not appropriate for
    /// use in Unicode text strings.
    /// </summary>
    public QPdfString CreateBinaryString(byte[] bytes)
    {
        var handle = API.QPDF_OH_New_Binary_String(Handle, bytes);
        return new((QPdfRef)handle, this);
    }

    public QPdfStream CreateStream(byte[] decodedBytes, bool indirect=true)
    {
        var handle = API.QPDF_OH_New_Stream(Handle);
        // Streams are indirect by default because a PDF stream object cannot be a direct object.
        if (indirect) { handle = API.QPDF_Make_Indirect_Object(Handle, handle); }

        var stream = new QPdfStream((QPdfRef)handle, this);
        // The bytes are set after the handle is made indirect, so the data lands on the object the
        // returned wrapper points at.
        stream.ReplaceData(decodedBytes);

        return stream;
    }

    /// <summary>
    /// Adds an initial and final newline to content, then stores its ASCII
    /// bytes as a content stream.
    /// </summary>
    /// <param name="content">The content to turn into an ASCII content stream</param>
    /// <param name="indirect">Whether the resulting stream should be indirect</param>
    public QPdfStream CreateAsciiContentStream(string content, bool indirect=true)
    {
        // The surrounding newlines keep the operator from merging with tokens of neighbouring
        // content streams, so "q" is stored as "\nq\n".
        var bytes = Encoding.ASCII.GetBytes("\n" + content + "\n");
        return CreateStream(bytes, indirect);
    }

    /// <summary>
    /// Create a content stream with the contents of "q", to use with
    /// contentstream_insert_front.
    /// </summary>
    public QPdfStream SaveStateStream() => _savedStateStream ?? (_savedStateStream = CreateAsciiContentStream("q"));

    /// <summary>
    /// Create a content stream with the contents of "Q", to use with
    /// content_stream_insert_back.
    /// </summary>
    public QPdfStream RestoreStateStream() => _restoreStateStream ?? (_restoreStateStream = CreateAsciiContentStream("Q"));

    // See ContentStreams.GuardPdfContentsWithSaveRestore.
    internal bool TryMarkContentGuarded(QPdfObjectId page) => _guardedContentPages.Add(page);

    public void Save(Stream dest, bool compress=false, QpdfSaveEncryption? encryption=null)
    {
        // Saves are serialized on a per-context lock so two threads never write the same native
        // document at once.
        lock (_lock)
        {
            API.Save(this.Handle, dest, compress, encryption);
        }
    }

    private QPdfStream? _savedStateStream;
    private QPdfStream? _restoreStateStream;
    private readonly HashSet<QPdfObjectId> _guardedContentPages;
}
