namespace Lornetec.Docx.ChangeList.DeparturesTable.Models
{
    /// <summary>
    /// The aligned set for one spreadsheet row: the value in its section reference column, and a
    /// <see cref="XlsxDeparture"/> for each table column that we're interested in.
    /// </summary>
    public sealed record AlignedXlsxDepartureRow(
        string SectionReferenceText, IReadOnlyDictionary<int, XlsxDeparture> ByColumn
    );
}
