/*
 * Holds one row of a changes report. The row counts as a real change unless its operation is one
 * of three non-change names. That operation comes from OperationKind when set, and from
 * OperationType otherwise.
 */
using System;
using System.Collections.Generic;
namespace Lornetec.Docx.ChangeList.DeparturesTable.Models;
public record ChangesReportItem(
    string Identifier,
    string Location,
    string OperationType,
    string ContentType,
    string StatusId,
    StatusDetails StatusDetails,
    string Notes,
    List<string> TokenIds,
    string MoveName)
{
    /// <summary>
    /// Matching ignores case, so "MATCH" also counts as no change.
    /// </summary>
    static readonly HashSet<string> NonChangeOperations = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "match",
        "inline-sub-match",
        "ignored-region"
    };
    public string OperationId {get;init;}
    public string OperationKind {get;init;}
    public bool IsRealChange { get =>
        !NonChangeOperations.Contains(OperationKind ?? OperationType); }
}
