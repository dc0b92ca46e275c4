/*
 * Two immutable records carry data: a text run with its formatting flags and color, and a change
 * entry with its identifiers, token list, status and notes.
 */
using System.Collections.Generic;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Json;

public sealed record CombinedDeparturesSegmentDto(
    string Text,
    bool Bold,
    bool Strikethrough,
    bool Underline,
    string Color);

/// <summary>
/// Record equality compares TokenIds with the list's own Equals, not element by element.
/// </summary>
public sealed record CombinedDeparturesChangeDto(
    string Identifier,
    string OperationId,
    string OperationType,
    string ContentType,
    IReadOnlyList<string> TokenIds,
    string StatusId,
    string Notes,
    string MoveName);
