/*
 * Numbering token holding label text, its paragraph token id, a rectangle index and optional
 * revision.
 */
using Lornetec.Docx.Model.Content;

namespace Lornetec.Docx.ChangeList.Models.Tokens;

internal sealed record NumberingToken(
    TokenId Id,
    TokenId ParentId,
    string Value,
    TokenId ParagraphTokenId,
    int RectangleIndex,
    Revision? Revision
) : Token(Id, TokenType.Numbering, ParentId, Revision)
{
    public override string ToString()
    {
        // Debug text shows only Value.
        return $"{nameof(NumberingToken)}({Value})";
    }
}
