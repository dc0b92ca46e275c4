
namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// One line of an index: the entry, its title, tab, date, identifier, pages and mark, with an
/// optional note and main page.
/// </summary>
internal sealed record IndexLine(string EntryId, string Title, string Tab, string Date,
    string Identifier, string Pages, IndexMark Mark)
{
    /// <summary>
    /// Empty unless set, like MainPage.
    /// </summary>
    public string Note { get; init; } = "";
    /// <summary>Blank unless set.</summary>
    public string MainPage { get; init; } = "";
}
