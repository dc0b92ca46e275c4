/*
 * Pairs a clause with its tokens, operations, comments and optional container regions, forwarding
 * the clause's id, parent, change flag, type and paragraph indexes from Clause on each read.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.ChangeList.Json.DTO;
using Lornetec.Docx.ChangeList.Models.Primitives;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Models;

/// <summary>
/// Extends ClauseInfo with its tokens, operations and comments.
/// </summary>
public sealed record ExtendedClauseInfo(
    ClauseInfo Clause,
    IReadOnlyList<ExtendedTokenInfo> Tokens,
    IReadOnlyList<OperationDto> Operations,
    IReadOnlyList<CommentDetailsDto> Comments,
    IReadOnlyList<Region>? ContainerRegions = null)
{
    public int Id => Clause.Id;
    public int? ParentClauseId => Clause.ParentClauseId;
    public bool HasChanges => Clause.HasChanges;
    public ClauseType ClauseType => Clause.ClauseType;

    /// <summary>
    /// Built once at construction from each token's Token.Id, in Tokens order; a with-expression
    /// that replaces Tokens copies this list unchanged rather than rebuilding it.
    /// </summary>
    public IReadOnlyList<string> TokenIds { get; } = Tokens.Select(token => token.Token.Id).ToList();

    public int? OriginalParagraphIndex => Clause.OriginalParagraphIndex;
    public int? CurrentParagraphIndex => Clause.CurrentParagraphIndex;
}
