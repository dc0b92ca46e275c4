/*
 * Maps comment range starts, range ends and comment references each to one CommentReferenceToken.
 * Each token keeps the element's comment id and the parent id, and is tagged with a matching
 * TokenType so the three markers stay distinguishable.
 */
using System.Collections.Generic;
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Docx.Model.Content;

namespace Lornetec.Docx.ChangeList.Serializers;

internal static class CommentReferenceSerializer
{
  public static IEnumerable<Token> HandleCommentRangeStart(CommentRangeStart element, TokenId parentId, ChangeListState state)
  {
    // Because these methods are iterators, an id is taken from the shared state only when the
    // returned sequence is enumerated.
    var id = state.TokenIdManager.GetNextTokenId();
    yield return new CommentReferenceToken(id, TokenType.CommentRangeStart, parentId, element.Id, null);
  }
  
  public static IEnumerable<Token> HandleCommentRangeEnd(CommentRangeEnd element, TokenId parentId, ChangeListState state)
  {
    var id = state.TokenIdManager.GetNextTokenId();
    yield return new CommentReferenceToken(id, TokenType.CommentRangeEnd, parentId, element.Id, null);
  }

  public static IEnumerable<Token> HandleCommentReference(CommentReference element, TokenId parentId, ChangeListState state)
  {
    var id = state.TokenIdManager.GetNextTokenId();
    yield return new CommentReferenceToken(id, TokenType.CommentReference, parentId, element.Id, null);
  }
}
