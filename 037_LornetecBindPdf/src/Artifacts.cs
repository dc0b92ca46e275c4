using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using Lornetec.Bind.Text;
using Lornetec.Bind.Pdf.Assemble;

namespace Lornetec.Bind.Pdf;

/// <summary>
/// A PDF artifact: path + source SHA.
/// </summary>
public sealed record PdfHandle(string Path, string Sha256);

/// <summary>
/// Inputs to a check: the two PDFs plus the plan that produced the output and
/// the term list it was given.
/// </summary>
public sealed record VerifyContext(
    PdfHandle Original,
    PdfHandle Output,
    RedactionPlan Plan,
    CompiledQuery AppliedTerms,
    TermExemptions TermExempt)
{
    /// <summary>
    /// It is init-only and optional, so it stays null unless set when the context is built, and
    /// every check reading it must handle null.
    /// </summary>
    public AssemblyText? Drawn { get; init; }
}

/// <summary>
/// The watermark and stamps drawn by the assembly step, published on the
/// context for the checks to read.
/// </summary>
public sealed record AssemblyText(
    string? Watermark,
    IReadOnlyList<PlacedStamp> Stamps);
