/*
 * Emits a single BookmarkToken for a bookmark start element, carrying the bookmark's name and
 * linking it to the given parent token.
 */
using System.Collections;
using System.Collections.Generic;
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Docx.Model.Content;

namespace Lornetec.Docx.ChangeList.Serializers;

/// <summary>
/// This is a marker-only serializer.
/// </summary>
internal static class BookmarkSerializer
{
  public static IEnumerable<Token> HandleBookmarkStart(BookmarkStart element, TokenId parentId, ChangeListState state)
  {
    // Runs only when the result is enumerated, so ids follow enumeration order.
    var id = state.TokenIdManager.GetNextTokenId();
    yield return new BookmarkToken(id, parentId, element.Name, null);
  }
}
