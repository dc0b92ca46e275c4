/*
 * Holds the English text for the index and cover pages as an immutable record whose init-only
 * properties each start with a default, so a caller can replace single labels with an object
 * initializer or a with expression and keep the rest.
 */
using System.Collections.Generic;

namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>Front-matter labels. Defaults are <i>EN</i>.</summary>
public sealed record FrontMatterLabels
{
    /// <summary>
    /// Each label is nullable, so a caller may also set one to null.
    /// </summary>
    public string? IndexHeading { get; init; } = "INDEX";
    public string? Between { get; init; } = "BETWEEN:";
    public string? PartiesJoiner { get; init; } = "and";
    public string? PreparedBy { get; init; } = "Prepared by";
    public string? StruckOut { get; init; } = "struck out";
    public string? Withdrawn { get; init; } = "withdrawn";
    public string? CoverBookmark { get; init; } = "Cover";

    /// <summary>Column heads per column. <c>MainPage</c> defaults to <c>Main bundle</c>.</summary>
    public IReadOnlyDictionary<IndexColumn, string>? Columns { get; init; } = new Dictionary<IndexColumn, string>
    {
        [IndexColumn.Tab] = "Tab",
        [IndexColumn.Title] = "Document",
        [IndexColumn.Date] = "Date",
        [IndexColumn.Identifier] = "Exhibit",
        [IndexColumn.Pages] = "Pages",
        [IndexColumn.Note] = "Note",
        [IndexColumn.MainPage] = "Main bundle",
    };
}
