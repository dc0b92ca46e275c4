namespace Lornetec.PDF.Qpdf;

internal partial class QPdfContext
{
    /// <summary>
    /// The native document handle, as the FFI layer names it.
    /// </summary>
    internal API.HQPDFData NativeContext => Handle;

    public void Save(Stream dest, bool compress, QpdfSaveEncryption? encryption, bool linearize)
    {
        lock (_lock)
        {
            API.Save(this.Handle, dest, compress, encryption, linearize);
        }
    }
}
