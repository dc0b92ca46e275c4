using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Content;

namespace Lornetec.Docx.ChangeList.DeparturesTable
{
    /// <summary>
    /// Represents a numbered clause from the input documents that
    /// can have changes. This is used to identify which clauses
    /// have changed, and whether they're main sections or not.
    /// </summary>
    /// <param name="Id">
    /// The index of the clause in the list of numbered clauses.
    /// </param>
    /// <param name="ParentId">
    /// The index of the parent clause in the list of numbered clauses.
    /// If null, the clause has no parent.
    /// </param>
    /// <param name="NumberingValue">
    /// The full numbering value of the section, e.g. "10.1.2(a)".
    /// </param>
    /// <param name="IsMainSection">
    /// Whether the section is a main section or a sub-section.
    /// </param>
    /// <param name="Tokens">
    /// The tokens that make up the clause's text, if available.
    /// </param>
    internal record ClauseSectionInfo(
        int Id,
        int? ParentId,
        string NumberingValue,
        bool IsMainSection,
        IReadOnlyList<string> Tokens
    );
}
