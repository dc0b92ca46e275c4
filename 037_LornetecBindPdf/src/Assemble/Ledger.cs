namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// One document in the output set: the entry as supplied, the letter and section it sits in,
/// and its page count.
/// </summary>
internal sealed record FlatEntry(AssemblyEntry Entry, string SectionLetter,
    AssemblySection Section, int PageCount);

/// <summary>One row of the ordered page ledger: either a front-matter page (Entry is null,
/// its title in Label) or a page of one entry. Number is the printed page number, or null
/// where none is printed; Id is the page's identifier, when it has one.</summary>
internal sealed record OutputPage(int Index, FlatEntry? Entry, int DocPage, int? Number,
    string? Id, string? Label)
{
    /// <summary>The section text of this page; empty unless set.</summary>
    public string Section { get; init; } = "";

    /// <summary>
    /// A row counts as front matter only by having no entry, so every page of a document must carry
    /// its FlatEntry or it will be treated as front matter.
    /// </summary>
    public bool IsFrontMatter => Entry is null;
}

/// <summary>One entry with the printed number of its first page, if any, and its index
/// label.</summary>
internal sealed record EntryPages(FlatEntry Flat, int? FirstPage, string? IndexLabel);
