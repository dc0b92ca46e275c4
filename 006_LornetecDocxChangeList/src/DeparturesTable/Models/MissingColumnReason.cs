namespace Lornetec.Docx.ChangeList.DeparturesTable.Models;

/// <summary>
/// Why a configured column landmark/index doesn't exist in the source table.
/// Drives the orange "Missing via X" banner and the column's tooltip.
/// </summary>
public enum MissingColumnReason
{
    /// <summary>Table fits the import standard; the reference column is not yet appended.</summary>
    NotYetAdded = 0,

    /// <summary>Column had a landmark but it no longer matches the template's current header.</summary>
    Removed     = 1,

    /// <summary>Landmark unset or otherwise unresolvable; configured 1-based index is out of range.</summary>
    Absent      = 2,
}
