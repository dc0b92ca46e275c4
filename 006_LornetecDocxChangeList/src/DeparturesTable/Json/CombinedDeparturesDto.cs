using System;
using System.Collections.Generic;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Json;

/// <summary>
///     The combined table as a JSON-serializable DTO: its mode, its columns and its rows.
/// </summary>
public sealed record CombinedDeparturesDto(
    string Mode,
    IReadOnlyList<CombinedDeparturesColumnDto> Columns,
    IReadOnlyList<CombinedDeparturesRowDto> Rows
);

/// <summary>
///     A column of the combined table: its index, its header and an optional left header.
/// </summary>
public sealed record CombinedDeparturesColumnDto(
    int Index,
    string Header,
    string? LeftHeader = null
);

/// <summary>
///     A row of the combined table: its reference, its cells keyed by column index, and the
///     columns it lacks.
/// </summary>
public sealed record CombinedDeparturesRowDto(
    int? OriginalParagraphIndex,
    string Reference,
    IReadOnlyDictionary<int, CombinedDeparturesCellDto> Cells,
    IReadOnlyList<CombinedDeparturesMissingColumnDto>? MissingColumns = null,
    string? RowKey = null,
    string? SuggestedTitle = null
);

/// <summary>
///     A column a row lacks, with the reason and an optional reference column.
/// </summary>
public sealed record CombinedDeparturesMissingColumnDto(
    int Column,
    string Reason,
    int? RefColumn = null
);

/// <summary>
///     One cell: its preview segments and the changes it holds, with optional page, word counts
///     and comments.
/// </summary>
public sealed record CombinedDeparturesCellDto(
    bool HasChanges,
    int ChangeCount,
    IReadOnlyList<CombinedDeparturesSegmentDto> Preview,
    IReadOnlyList<CombinedDeparturesChangeDto> Changes,
    int? Page = null,
    int WordsAdded = 0,
    int WordsRemoved = 0,
    IReadOnlyList<CombinedDeparturesCommentDto>? Comments = null
);
