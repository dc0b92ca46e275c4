/*
 * Serializable container carrying one required, read-only list of clause records.
 */
using System.Collections.Generic;
using Lornetec.Docx.ChangeList.DeparturesTable.Models;

namespace Lornetec.Docx.ChangeList.Models;

[System.Serializable]
public sealed class ClausesData
{
    /// <summary>
    /// Required init-only: every construction must supply the list.
    /// </summary>
    public required IReadOnlyList<ClauseInfo> Clauses { get; init; }
}
