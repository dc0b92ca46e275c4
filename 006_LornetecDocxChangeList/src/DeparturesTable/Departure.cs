using System.Collections.Generic;
using Lornetec.Docx.Model.Content;

namespace Lornetec.Docx.ChangeList.DeparturesTable
{
    /// <summary>
    /// Represents a single row in the table of departures.
    /// </summary>
    /// <param name="ParagraphIndex">
    /// The index of the departing paragraph in the original/formatted document.
    /// </param>
    /// <param name="Page">
    /// The page of the departing paragraph in the original/formatted document.
    /// </param>
    /// <param name="SectionReference">
    /// A section reference to identify the paragraph in the original/formatted document.
    /// </param>
    /// <param name="Paragraphs">
    /// One or more paragraphs from the original/formatted document representing the departing content.
    /// </param>
    /// <param name="Comments">
    /// One or more paragraphs representing comments on the departure, if
    /// a provider has been registered to provide comments for departures,
    /// e.g. AI summaries.
    /// </param>
    /// <param name="IncludedClauseIds">
    /// The ids of the clauses included in the departure.
    /// </param>
    internal record Departure(
        int ParagraphIndex,
        int Page,
        IReadOnlyList<Paragraph> SectionReference,
        IReadOnlyList<Paragraph> Paragraphs,
        IReadOnlyList<Paragraph> Comments,
        ISet<int> IncludedClauseIds
    );
}
