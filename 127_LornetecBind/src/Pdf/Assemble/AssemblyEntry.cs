namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>One comparison entry: its cover or single-page PDF, its label, and its main-document page.</summary>
public sealed record AssemblyEntry(
    string Id,
    string Title,
    EntryContent Content)
    : AssemblyNode(Id, Title)
{
    /// <summary>The short entry label drawn on the tab.</summary>
    public string? Tab { get; init; }

    public string? Label { get; init; }

    public string? Legend { get; init; }

    /// <summary>
    /// Held as a string, not parsed here.
    /// </summary>
    public string? Date { get; init; }

    /// <summary>The document page ids this entry's binder spans, in order (empty when none carry a stable id).</summary>
    public IReadOnlyList<string>? PageIds { get; init; }

    /// <summary>
    /// Starts as IndexMark.Default unless an initializer sets another mark.
    /// </summary>
    public IndexMark Mark { get; init; } = IndexMark.None;

    /// <summary>
    /// Null when the host attaches no external note to this entry.
    /// </summary>
    public EntryNote? Note { get; init; }

    /// <summary>The document page the host flagged as this entry's main cover page, or null when none.</summary>
    public string? MainPage { get; init; }
}
