/*
 * Assembles, for each clause, the visible tokens, operations, comments and layout regions that
 * touch it, packed into a context together with the per-token extended info. BuildContext indexes
 * document tokens by id, builds extended token records with their revisions and comment ids,
 * derives a child-to-parent map, and computes the set of tokens reached by any operation.
 * BuildExtendedClauses then joins these lookups per clause. The token dictionary is built first
 * because the parent map, visible-token set and revision and comment indexes all read it.
 */
using Lornetec.Docx.ChangeList.DeparturesTable.Models;
using Lornetec.Docx.ChangeList.Json.DTO;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.ChangeList.Models.Primitives;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Extraction;

/// <summary>
/// Builds extended clause info by combining clauses with token, comment, and operation data.
/// </summary>
internal sealed class ExtendedClauseInfoBuilder
{
    /// <summary>
    /// Builds the complete extraction context from the provided parameters.
    /// </summary>
    public static DepartureExtractionContext BuildContext(DepartureExtractionParameters parameters)
    {
        // ToDictionary throws if two document tokens share an id, so ids are expected to be
        // unique.
        var tokensById = parameters.ChangeListData.DocumentTokens.ToDictionary(t => t.Token.Id, t => t.Token);
        var extendedTokensById = BuildExtendedTokens(parameters, tokensById);
        var parentByTokenId = BuildParentMap(tokensById);

        return new DepartureExtractionContext(BuildExtendedClauses(parameters, extendedTokensById, parentByTokenId, BuildVisibleTokenIds(parameters, tokensById)), extendedTokensById);
    }

    /// <summary>
    /// Each child id is paired with the id of the token that lists it, letting region lookup climb
    /// from a token towards its ancestors.
    /// </summary>
    private static Dictionary<string, string> BuildParentMap(IDictionary<string, TokenDto> tokensById) =>
        tokensById.Values
            .SelectMany(token => token.ChildTokenIds.EmptyIfNull().Select(childId => (childId, token.Id)))
            .ToDictionaryIgnoringDoubles(pair => pair.Item1, pair => pair.Item2);

    /// <summary>
    /// Returns the regions of the token itself or of its nearest ancestor that has any; e.g. a
    /// paragraph with no regions whose parent holds two regions yields the parent's two. Returns
    /// null when no token on the chain has regions.
    /// </summary>
    private static IReadOnlyList<Region>? ResolveClauseRegions(
        string tokenId,
        IDictionary<string, ExtendedTokenInfo> extendedTokensById,
        IDictionary<string, string> parentByTokenId)
    {
        string? current = tokenId;
        while (current != null)
        {
            var regions = extendedTokensById.ValueOrDefault(current)?.Regions;
            if (regions is { Count: > 0 })
            {
                return regions;
            }

            // The walk ends once a token has no entry in the parent map.
            current = parentByTokenId.ValueOrDefault(current);
        }

        return null;
    }

    /// <summary>
    /// A token is visible when an operation names it or any of its ancestors, because each named id
    /// is expanded to itself plus all descendants.
    /// </summary>
    private static HashSet<string> BuildVisibleTokenIds(DepartureExtractionParameters parameters, IDictionary<string, TokenDto> tokensById) =>
        parameters.ChangeListData.Operations
            .SelectMany(owp => owp.Operation.GetTokensIds())
            .SelectMany(tokenId => TokenDtoExtensions.DescendantsTokenIdsAndSelf(tokenId, tokensById))
            .ToHashSet();

    private static IReadOnlyList<ExtendedClauseInfo> BuildExtendedClauses(
        DepartureExtractionParameters parameters,
        IDictionary<string, ExtendedTokenInfo> extendedTokensById,
        IDictionary<string, string> parentByTokenId,
        ICollection<string> visibleTokenIds)
    {
        // Ids are deduplicated per operation and operations per token, so one operation appears
        // once in a token's list even if it names that token twice.
        var operationsByTokenId = parameters.ChangeListData.Operations
            .Select(owp => owp.Operation)
            .SelectMany(op => op.GetTokensIds().Distinct().Select(tokenId => (tokenId, op)))
            .GroupBy(item => item.tokenId)
            .ToDictionary(g => g.Key, g => (IReadOnlyList<OperationDto>)g.Select(item => item.op).Distinct().ToList());

        var commentsById = parameters.ChangeListData.Comments.ToDictionary(c => c.Id);

        return parameters.ClausesData.Clauses
            .Select(clause => BuildClause(clause))
            .AsReadOnlyList();

        ExtendedClauseInfo BuildClause(ClauseInfo clause)
        {
            // Only visible tokens with extended info are kept, in clause order.
            var tokens = clause.Tokens.Where(visibleTokenIds.Contains).Select(tokenId => extendedTokensById.ValueOrDefault(tokenId)).WhereNotNull().ToList();
            // Operations come from every clause token, not only visible ones, and an operation
            // spanning several tokens is listed once.
            var operations = clause.Tokens.SelectMany(tokenId => operationsByTokenId.ValueOrDefault(tokenId).EmptyIfNull()).Distinct().AsReadOnlyList();
            // Comments are gathered only from the kept tokens; ids with no matching comment are
            // dropped.
            var comments = tokens.SelectMany(token => token.CommentIds).Distinct().Select(id => commentsById.ValueOrDefault(id)).WhereNotNull().ToList();
            var regions = ResolveClauseRegions(clause.ParagraphTokenId, extendedTokensById, parentByTokenId);

            return new ExtendedClauseInfo(clause, tokens, operations, comments, regions);
        }
    }

    private static Dictionary<string, ExtendedTokenInfo> BuildExtendedTokens(
            DepartureExtractionParameters parameters,
            IDictionary<string, TokenDto> tokensById)
    {
        var wordDocTokensById = parameters.ChangeListData.DocumentTokens.ToDictionary(t => t.Token.Id);
        var revisionsByTokenId = DepartureExtractionIndexes.IndexRevisionsByTokenId(parameters.ChangeListData, tokensById);
        var commentIdsByTokenId = DepartureExtractionIndexes.IndexCommentIdsByTokenId(parameters.ChangeListData, tokensById);

        // A token with no indexed comments gets an empty list, and its comment ids are
        // deduplicated.
        return wordDocTokensById.ToDictionary(kvp => kvp.Key, t => new ExtendedTokenInfo(
            t.Value, revisionsByTokenId.ValueOrDefault(t.Key), commentIdsByTokenId.ValueOrDefault(t.Key).EmptyIfNull().Distinct().ToList()));
    }
}
