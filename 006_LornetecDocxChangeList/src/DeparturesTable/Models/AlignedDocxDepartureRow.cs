using Lornetec.Docx.Model.Content;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Models
{
    /// <summary>
    /// A set of aligned table rows: the <see cref="Paragraph"/>s of its section reference, and a
    /// <see cref="DocxDeparture"/> for each table column that we're interested in.
    /// </summary>
    public record AlignedDocxDepartureRow(
        IReadOnlyList<Paragraph> SectionReference, IReadOnlyDictionary<int, DocxDeparture> ByColumn
    );
}
