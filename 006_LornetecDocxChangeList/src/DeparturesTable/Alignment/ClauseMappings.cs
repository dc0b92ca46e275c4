using System.Collections.Generic;
using Lornetec.Docx.ChangeList.DeparturesTable.Models;
using ClauseId = System.Int32;



namespace Lornetec.Docx.ChangeList.DeparturesTable.Alignment;

/// <summary>
/// Mapping structure containing two dictionaries:
/// <list type="number">
///     <item>
///     A dictionary from each clause ID to its effective index in the table of contents.
///     </item>
///     <item>
///     A dictionary from each paragraph index of the current version to its corresponding effective index in the table of contents.
///     </item>
/// </list>
/// </summary>
internal sealed record ClauseMappings
{
    /// <param name="ByClauseId">
    /// Mapping from clause ID to effective index.
    /// </param>
    /// <param name="ByCurrentParagraphIndex">
    /// Mapping from paragraph index <b>in the current version</b> to effective index.
    /// </param>
    public ClauseMappings(Dictionary<ClauseId, EffectiveIndex> ByClauseId, Dictionary<int, EffectiveIndex> ByCurrentParagraphIndex)
    {
        // Both dictionaries are kept as the given references, not copied, so later changes by the
        // caller show through this record, and the init setters can swap either one out.
        this.ByClauseId = ByClauseId;
        this.ByCurrentParagraphIndex = ByCurrentParagraphIndex;
    }

    /// <summary>
    /// Mapping from clause ID to effective index.
    /// </summary>
    public Dictionary<ClauseId, EffectiveIndex> ByClauseId { get; init; }

    /// <summary>
    /// Mapping from paragraph index <b>in the current version</b> to effective index.
    /// </summary>
    public Dictionary<int, EffectiveIndex> ByCurrentParagraphIndex { get; init; }

    /// <summary>
    /// Lets callers write var (byId, byParagraph) = mappings; the out parameters must stay in this
    /// order to match existing deconstructions.
    /// </summary>
    public void Deconstruct(out Dictionary<ClauseId, EffectiveIndex> ByClauseId, out Dictionary<int, EffectiveIndex> ByCurrentParagraphIndex)
    {
        // Record equality compares these dictionaries by reference, so two mappings with equal
        // contents but separate dictionary instances are not equal.
        ByClauseId = this.ByClauseId;
        ByCurrentParagraphIndex = this.ByCurrentParagraphIndex;
    }
}
