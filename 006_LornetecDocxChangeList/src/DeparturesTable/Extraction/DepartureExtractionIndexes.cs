/*
 * Builds two lookups keyed by token id: the comment ids covering each token, and the revision that
 * applies to it. Both walk token trees through DescendantsAndSelf with the shared tokensById map.
 * The revision lookup gathers its pairs from top-level and comment operations through
 * TokenIdAndRevisions.
 */
using Lornetec.Docx.ChangeList.Json.DTO;
using Lornetec.Docx.ChangeList.Models.Operations;
using Lornetec.Docx.Model.Content;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Extraction;

internal static class DepartureExtractionIndexes {
    public static IDictionary<string, List<string>> IndexCommentIdsByTokenId(
        ChangeListData changeListData,
        IDictionary<string, TokenDto> tokensById
    ) {
        // Each token reached from a comment anchor, except the first element DescendantsAndSelf
        // returns, is paired with that anchor's CommentId; a token under two anchors keeps both
        // ids, deduplicated.
        return changeListData.DocumentTokens
            .Where(t => t.Token.Type == ChangeList.Models.Tokens.TokenType.CommentAnchor)
            .SelectMany(t => t.Token.DescendantsAndSelf(tokensById).Skip(1).Select(ct => (Token: ct, t.Token.CommentId)))
            .GroupBy(item => item.Token)
            .ToDictionary(
                group => group.Key.Id,
                group => group.Select(item => item.CommentId).Distinct().ToList()
            );
    }

    public static IDictionary<string, Revision> IndexRevisionsByTokenId(
        ChangeListData changeListData,
        IDictionary<string, TokenDto> tokensById
    ) {
        // Top-level operations come before comment operations, and one token id can be produced
        // more than once, so the conversion tolerates repeated keys.
        return changeListData.Operations
            .Select(operationWithPart => operationWithPart.Operation)
            .Concat(
                changeListData.Comments
                    .SelectMany(comment => comment.Operations)
            )
            .SelectMany(operation => TokenIdAndRevisions(operation, tokensById).WhereNotNull())
            .ToDictionaryIgnoringDoubles(
                item => item.tokenId,
                item => item.revision
            );
    }

    private static IEnumerable<(string tokenId, Revision? revision)> TokenIdAndRevisions(
        OperationDto operation,
        IDictionary<string, TokenDto> tokensById
    ) {
        // Deletion and insertion tokens get bare Delete and Insert revisions, yielded even when
        // the operation type maps to no revision.
        if (operation.DeletionTokenId != null) {
            yield return (operation.DeletionTokenId, new Revision.Delete("", null));
        }

        if (operation.InsertionTokenId != null) {
            yield return (operation.InsertionTokenId, new Revision.Insert("", null));
        }

        var revision = operation.Type.ToRevision();
        // Stopping here means sub-operations of an operation whose type has no revision are never
        // indexed.
        if (revision == null) {
            yield break;
        }

        if (operation.TokenId != null) {
            yield return (operation.TokenId, revision);

            // The indexer throws if the token id is missing from tokensById.
            var token = tokensById[operation.TokenId];
            var commonKeepDescendants = token.DescendantsAndSelf(tokensById);
            for (var i = 0; i < commonKeepDescendants.Length; i++) {
                var descendant = commonKeepDescendants[i];
                yield return (descendant.Id, revision);
            }
        }

        foreach (var subOperation in operation.SubOperations.EmptyIfNull()) {
            if (subOperation.TokenId == null) {
                continue;
            }

            var token = tokensById[subOperation.TokenId];
            // Each sub-operation uses its own type's revision, which is not checked for null here.
            var subOpRevision = subOperation.Type.ToRevision();
            var descendants = token.DescendantsAndSelf(tokensById);
            for (var i = 0; i < descendants.Length; i++) {
                var descendant = descendants[i];
                yield return (descendant.Id, subOpRevision);
            }
        }
    }
}
