/*
 * Builds the comment data for a change list: each comment body in the main document part is
 * tokenized, run through the operation transform and linked to its thread root, and the main
 * document's tokens are walked to find where each comment is anchored. Anchors come from matched
 * range start and end marks, or, if a comment has no usable range, from the last token with a
 * region before its reference mark. Both results are returned together, and the shared state hands
 * out new token ids.
 */
namespace Lornetec.Docx.ChangeList.Serializers;

using Lornetec.Docx.Model.Comments;
using Lornetec.Docx.ChangeList.Models.Primitives;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Extensions;

using CmtM = Lornetec.Docx.Model.Comments;
using CmtML = Lornetec.Docx.ChangeList.Models.Comments;
using CmtTkn = Lornetec.Docx.ChangeList.Models.Tokens.CommentAnchorToken;

internal static class CommentsSerializer
{
    public static CommentSerializationResult SerializeCommentsPart(
        Model.DocxModel document, Models.Tokens.RootToken mainRoot, ChangeListState state)
    {
        // When the same comment is referenced more than once, the first anchor in document order
        // is kept.
        var anchorsById = ComputeCommentAnchors(mainRoot, state)
            .GroupBy(t => t.CommentId)
            .ToDictionary(g => g.Key, g => g.First());

        // Anchors are computed before this line, so anchor tokens take their ids before comment
        // content does; ToList runs the lazy loop now, not when the caller enumerates.
        var changelists = SerializeCommentContents(document.MainDocumentPart.Comments.Comments, state).ToList();

        return new CommentSerializationResult(changelists, anchorsById);
    }

    private static IEnumerable<CmtML.CommentDetails> SerializeCommentContents(CmtM.CommentCollection comments, ChangeListState state)
    {
        foreach (var comment in comments)
        {
            // This one id is passed to the tokenizer and also used for the root token that wraps
            // the children.
            var nextTokenId = state.TokenIdManager.GetNextTokenId();
            var tokens = RevisionTokenizer.SerializeChildren(comment.Content, nextTokenId, state).AsImmutableList();
            var rootToken = new Models.Tokens.RootToken(nextTokenId, tokens);
            var ops = ChangeList.Transforms.OperationTransformer.Run(rootToken).AsReadOnlyList();

            // Find's result is dereferenced directly, so a modern comment's RootId must resolve
            // within this same collection.
            Model.Ids.CommentId rootId = (comment as CmtM.CommentModern)?.RootId is not null
                ? comments.Find((comment as CmtM.CommentModern).RootId)!.CommentId
                : null;

            var details = CmtML.CommentDetails.From(comment, rootToken, ops, rootId);
            yield return details;
        }
    }

    static IEnumerable<CmtTkn> ComputeCommentAnchors(Models.Tokens.RootToken root, ChangeListState state)
    {
        var referenceTokens = new List<(Models.Tokens.CommentReferenceToken,
            Models.Tokens.Token?)>();
        var anchors = new Dictionary<Model.Ids.CommentId, CmtTkn>();

        var currentReferenceData = new Dictionary<Model.Ids.CommentId, List<Models.Tokens.Token>>();
        Models.Tokens.Token? previousVisibleToken = null;
        foreach (var token in root.Descendants())
        {
            switch (token)
            {
                case Models.Tokens.CommentReferenceToken c:
                {
                    switch (c.Type)
                    {
                        case Models.Tokens.TokenType.CommentReference:
                            // The last token with a region seen so far is stored here in case the
                            // comment has no usable range.
                            referenceTokens.Add((c, previousVisibleToken));
                            break;
                        case Models.Tokens.TokenType.CommentRangeStart:
                            // A repeated start for the same id replaces the list and drops any
                            // tokens already collected.
                            currentReferenceData[c.CommentId] = [];
                            break;
                        case Models.Tokens.TokenType.CommentRangeEnd:
                        {
                            // An end with no matching start, or with no tokens in between, makes
                            // no anchor, so the reference-mark case below handles that comment.
                            if (!currentReferenceData.TryGetValue(c.CommentId, out var refs) || refs.IsNullOrEmpty())
                                break;

                            currentReferenceData.Remove(c.CommentId);

                            var next = state.TokenIdManager.GetNextTokenId();
                            var children = refs.AsImmutableList();
                            var region = refs.AggregateRegions();
                            var anchor = new Models.Tokens.CommentAnchorToken(
                                next, c.ParentId, c.CommentId, children, region);
                            // If a second range for the same comment closes, the first one is kept.
                            anchors.TryAdd(c.CommentId, anchor);
                            break;
                        }

                        default:
                            throw new InvalidOperationException($"invalid comment reference token: {c.Type}");
                    }

                    break;
                }

                default:
                {
                    // Only tokens with a region can stand in as a fallback anchor, and comment
                    // marks never do because the case above handles them.
                    if (!token.Region.IsNullOrEmpty())
                    {
                        previousVisibleToken = token;
                    }

                    // Each token is added to every open range, so nested or overlapping comments
                    // each collect it.
                    currentReferenceData.Values.ForEach(l => l.Add(token));
                    break;
                }
            }
        }

        // Each reference mark gives at most one anchor. A range anchor comes first; otherwise the
        // previous visible token is wrapped, so a mark for comment 5 after text token T gives an
        // anchor with children [T] and T's region. Ranges with no reference mark return nothing.
        return referenceTokens.Select(p =>
        {
            var (refToken, prevToken) = p;
            if (anchors.TryGetValue(refToken.CommentId, out var anchor))
                return anchor;
            if (prevToken is null) return null!;

            var nextId = state.TokenIdManager.GetNextTokenId();
            var children = new[] { prevToken }.AsImmutableList();


            return new Models.Tokens.CommentAnchorToken(
                nextId, refToken.ParentId, refToken.CommentId, children, prevToken.Region);
        }).WhereNotNull().ToList();
    }
}
