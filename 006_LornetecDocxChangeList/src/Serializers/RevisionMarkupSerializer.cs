/*
 * Converts move-from and move-to range start and end markers into tokens, one per element, each
 * under the given parent with a new id from the shared TokenIdManager. Start tokens carry the
 * element's Name; end tokens carry only their ids.
 */
using System.Collections.Generic;
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Docx.Model.Content;

namespace Lornetec.Docx.ChangeList.Serializers
{
    internal static class RevisionMarkupSerializer
    {
        /// <summary>
        /// As an iterator, the id is drawn only when the single token is enumerated, so ids follow
        /// enumeration order.
        /// </summary>
        public static IEnumerable<Token> HandleMoveFromRangeStart(
            MoveFromRangeStart element,
            TokenId parentId,
            ChangeListState state
        )
        {
            var id = state.TokenIdManager.GetNextTokenId();
            yield return new MoveFromRangeStartToken(id, parentId, element.Name);
        }

        /// <summary>
        /// Nothing is read from the end element; only its place in the token stream is recorded.
        /// </summary>
        public static IEnumerable<Token> HandleMoveFromRangeEnd(
            MoveFromRangeEnd element,
            TokenId parentId,
            ChangeListState state
        )
        {
            var id = state.TokenIdManager.GetNextTokenId();
            yield return new MoveFromRangeEndToken(id, parentId);
        }

        public static IEnumerable<Token> HandleMoveToRangeStart(
            MoveToRangeStart element,
            TokenId parentId,
            ChangeListState state
        )
        {
            var id = state.TokenIdManager.GetNextTokenId();
            yield return new MoveToRangeStartToken(id, parentId, element.Name);
        }

        public static IEnumerable<Token> HandleMoveToRangeEnd(
            MoveToRangeEnd element,
            TokenId parentId,
            ChangeListState state
        )
        {
            var id = state.TokenIdManager.GetNextTokenId();
            yield return new MoveToRangeEndToken(id, parentId);
        }
    }
}
