namespace Lornetec.Bind.Text;

/// <summary>
/// The process-wide lock around PDFium's native calls.
/// </summary>
public static class PdfiumGate {
    /// <summary>
    /// Being static, this one lock instance is shared by every caller in the process.
    /// </summary>
    public static readonly System.Threading.Lock Calls = new();
}
