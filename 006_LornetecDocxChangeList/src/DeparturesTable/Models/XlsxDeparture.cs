namespace Lornetec.Docx.ChangeList.DeparturesTable.Models;

/// <summary>
/// A single changelist row destined for the spreadsheet (XLSX) renderer: a clean, human-readable
/// version of <see cref="HtmlDeparture"/> holding the section reference and the visible
/// paragraph text, rather than the raw markup. The comments are
/// carried as per-run styled text (<see cref="Comments"/>) so they can be rendered with the
/// same inline colouring/strikethrough as <see cref="Paragraphs"/>.
/// <para>
/// Plain text is the <see cref="XlsxRichText.Text"/> of
/// each part; the styled runs drive the spreadsheet cells.
/// </para>
/// </summary>
public sealed record XlsxDeparture(
    string? SectionReferenceText,
    XlsxRichText Paragraphs,
    XlsxRichText? Comments = null,
    int Page = 0);
