/*
 * Math token whose revision may be null, stored with an IsModified flag.
 */
using Lornetec.Docx.Model.Content;

namespace Lornetec.Docx.ChangeList.Models.Tokens;

internal sealed record MathToken(TokenId Id, TokenId ParentId, Revision? Revision, bool IsModified)
    : Token(Id, TokenType.Math, ParentId, Revision);
