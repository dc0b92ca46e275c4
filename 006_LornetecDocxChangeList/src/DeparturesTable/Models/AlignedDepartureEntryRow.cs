namespace Lornetec.Docx.ChangeList.DeparturesTable.Models
{
    /// <summary>
    /// A set of departures table rows that align one-to-one—an entry per table column, and the columns
    /// the set leaves without an entry.
    /// </summary>
    /// <param name="OriginalParagraphIndex">
    /// The original paragraph index the row aligns by; <c>null</c> where none was recorded.
    /// </param>
    /// <param name="RowKey">
    /// An optional key identifying the row.
    /// </param>
    public record AlignedDepartureEntryRow(
        int? OriginalParagraphIndex,
        IReadOnlyDictionary<int, DepartureEntry> ByColumn,
        IReadOnlyList<MissingColumn>? MissingColumns = null,
        string? RowKey = null
    );
}
