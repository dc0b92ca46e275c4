using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// The output of a layout pass: the document that was laid out, its pages in
/// order, and any diagnostics attached to the result.
/// </summary>
public sealed record LayoutResult(DocumentModel Document, IReadOnlyList<PageFrame> Pages)
{
    /// <summary>
    /// Diagnostics attached to this result; empty by default.
    /// </summary>
    public IReadOnlyList<Lornetec.Docx.Layout.Model.Diagnostic> Diagnostics { get; init; } =
        Array.Empty<Lornetec.Docx.Layout.Model.Diagnostic>();
}
