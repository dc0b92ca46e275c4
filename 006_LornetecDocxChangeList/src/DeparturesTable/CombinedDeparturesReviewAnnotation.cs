using Lornetec.Docx.ChangeList.DeparturesTable.Models;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Docx.ChangeList.DeparturesTable;

/// <summary>
/// A reviewer comment keyed by original paragraph index. May apply to the whole row
/// (<see cref="ColumnIndex"/> == <see cref="NoColumn"/>) or to a single column.
/// </summary>
public record CombinedDeparturesReviewAnnotation(
    int? OriginalParagraphIndex,
    int ColumnIndex,
    string? StatusLabel,
    string? Note,
    string? RowKey = null)
{
    /// <summary>Sentinel for a row-level (not column-level) annotation.</summary>
    public const int NoColumn = -1;

    /// <summary>True when this annotation applies to one of the given columns (the whole row, or a matching column).</summary>
    public bool AppliesTo(IReadOnlyList<DepartureColumn> columns)
    {
        // A row-level annotation matches any column list, even an empty one; a column annotation
        // needs an exact Index match.
        return ColumnIndex == NoColumn || columns.Any(a => a.Index == ColumnIndex);
    }
}
