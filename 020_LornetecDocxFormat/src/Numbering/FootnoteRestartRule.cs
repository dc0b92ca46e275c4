namespace Lornetec.Docx.Format.Numbering;

/// <summary>
/// The footnote numbering scope: continue one sequence through the document, restart each
/// section, or restart each page.
/// </summary>
internal enum FootnoteRestartRule
{
    /// <summary>
    /// One sequence of footnote numbers through the whole document.
    /// </summary>
    Continuous,
    EachSection,
    EachPage,
}
