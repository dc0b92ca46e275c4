namespace Lornetec.Docx.ChangeList.DeparturesTable.Models
{
    /// <summary>
    /// A spreadsheet column that a departures table row leaves without an entry, and why.
    /// </summary>
    public sealed record MissingColumn(
        int Column, MissingColumnReason Reason, int? RefColumn = null
    );
}
