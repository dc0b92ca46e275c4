using System.Collections.Generic;
using Lornetec.Docx.ChangeList.Models.Primitives;
using Lornetec.Docx.Model.Content;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.ChangeList.Models.Tokens;

/// <summary>
/// A piece of the tokenised document. Region is the rendered area of the token, set once the
/// layout is known.
/// </summary>
internal abstract record Token(
    TokenId Id,
    TokenType Type,
    TokenId? ParentId,
    Revision? Revision = null,
    ImmutableList<SimpleRegion>? Region = null)
{
    /// <summary>
    /// A token without children yields only itself, unless its type is excluded.
    /// </summary>
    public virtual IEnumerable<Token> DescendantsAndSelf(params TokenType[] excluding)
    {
        if (!Type.IsAnyOf(excluding))
        {
            yield return this;
        }
    }
}
