/*
 * Immutable clause record that points to an optional parent clause by id and carries a change flag
 * and its tokens.
 */
using System.Collections.Generic;

namespace Lornetec.Docx.ChangeList.DeparturesTable;

public record ClauseInfo(
    int Id,
    int? ParentClauseId,
    bool HasChanges,
    ClauseType ClauseType,
    IReadOnlyList<string> Tokens
);
