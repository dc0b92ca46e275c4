namespace Lornetec.Docx.ChangeList.DeparturesTable.Models;

/// <summary>
/// Information about a clause in a document.
/// </summary>
/// <param name="Id">
/// The unique identifier of the clause.
/// </param>
/// <param name="ParentClauseId">
/// The parent clause ID, or null if this is a root-level clause.
/// </param>
/// <param name="HasChanges">
/// Whether or not the subtree below this node (including all other siblings of this node) have any changes.
/// </param>
/// <param name="ClauseType">
/// The type of the clause.
/// </param>
/// <param name="Tokens">
/// The individual tokens that make up the ClauseId (e.g. ["1", "9", "2", "B"]).
/// </param>
/// <param name="OriginalParagraphIndex">
/// The paragraph index in the original document (null if the clause was inserted).
/// </param>
/// <param name="CurrentParagraphIndex">
/// The paragraph index in the current document (null if the clause was deleted).
/// </param>
/// <param name="ParagraphTokenId">
/// The token text that appears at the beginning of a paragraph (e.g. "1.9.2.B").
/// </param>
public record ClauseInfo(int Id, int? ParentClauseId, bool HasChanges, ClauseType ClauseType, IReadOnlyList<string> Tokens, int? OriginalParagraphIndex, int? CurrentParagraphIndex = null, string? ParagraphTokenId = null);
