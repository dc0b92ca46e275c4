using System.Collections.Generic;
using Lornetec.Docx.Model.Content;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Models
{
    /// <summary>
    /// Represents a departure as recorded in the table of departures.
    /// </summary>
    [System.Serializable]
    public record DocxDeparture(
        IReadOnlyList<Paragraph> SectionReference,
        IReadOnlyList<Paragraph> Paragraphs,
        IReadOnlyList<Paragraph> Comments,
        int Page = 0);
}
