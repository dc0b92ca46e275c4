namespace Lornetec.Bind.Pdf;

/// <summary>
/// One clean check applied to a PDF, the PDF verification counterpart of the DOCX
/// <c>Lornetec.Bind.Docx.IVerificationCheck</c>. A check inspects the document and reports a result.
/// </summary>
public interface IVerificationCheck
{
    /// <summary>Identifier of this check.</summary>
    public string Id { get; }

    /// <summary>
    /// <see langword="true"/> when the check needs a PDFium page renderer to run.
    /// </summary>
    public bool NeedsPdfium { get; }

    /// <summary>
    /// Run the check over the document, scoped to the supplied page range, and return its result,
    /// observing <paramref name="ct"/>.
    /// </summary>
    public Lornetec.Bind.Text.CheckResult Run(
        VerifyContext context,
        Lornetec.Bind.Text.PageRange pages,
        System.Threading.CancellationToken ct);
}
