namespace Lornetec.Docx.ChangeList.DeparturesTable.Json;

/// <summary>
///     A comment from the comments report, carried into the combined table. Entries are matched to
///     clauses by <see cref="Id"/>; the other fields are the report's own and pass through as read.
/// </summary>
public sealed record CombinedDeparturesCommentDto(
    string Id,
    string? Author = null,
    string? Date = null,
    string Text = "",
    string? ThreadRootId = null
);
