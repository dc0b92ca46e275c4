/*
 * Converts external and bookmark hyperlinks into change-list tokens that wrap the tokens of their
 * content. Both methods reserve a new token id, serialize the hyperlink's children under that id
 * through RevisionTokenizer.SerializeChildren, and build a token carrying the destination and
 * revision. As iterators, they do no work until the result is enumerated.
 */
using System.Collections.Generic;
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Docx.Model.Content;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Collections;

namespace Lornetec.Docx.ChangeList.Serializers;

internal static class HyperlinkSerializer
{
    public static IEnumerable<Token> HandleHyperlinkExternal(
        HyperlinkExternal hyperlink,
        TokenId parentId,
        ChangeListState state)
    {
        // The id is taken before the children are serialized because they use it as their parent
        // id.
        var containedTokenId = state.TokenIdManager.GetNextTokenId();
        var containedTokens = RevisionTokenizer.SerializeChildren(hyperlink, containedTokenId, state).AsImmutableList();
        var revision = hyperlink.Revision;

        //AcceptReject standalone hyperlinks -- just emit the containedTokens!
        if (hyperlink.Relationship == null)
        {
            // Without a relationship there is no target, so the content is passed up without a
            // wrapping token.
            foreach (var token in containedTokens)
                yield return token;
            yield break;
        }

        yield return new ExternalHyperlinkToken(
            containedTokenId, 
            parentId,
            hyperlink.Relationship.TargetText,
            containedTokens,
            revision
        );
    }

    public static IEnumerable<Token> HandleHyperlinkInternal(
        HyperlinkAnchor hyperlink,
        TokenId parentId,
        ChangeListState state)
    {
        var containedTokenId = state.TokenIdManager.GetNextTokenId();
        var containedTokens = RevisionTokenizer.SerializeChildren(hyperlink, containedTokenId, state).AsImmutableList();
        var revision = hyperlink.Revision;

        // Anchor links carry a bookmark name rather than a relationship target.
        yield return new InternalHyperlinkToken(
            containedTokenId,
            parentId,
            hyperlink.BookmarkName,
            containedTokens,
            revision
        );
    }
}
