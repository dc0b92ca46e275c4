/*
 * Image token carrying its alt text and a required, non-nullable revision.
 */
namespace Lornetec.Docx.ChangeList.Models.Tokens;

internal sealed record ImageToken(TokenId Id, TokenId ParentId, string AltText, Docx.Model.Content.Revision Revision) : Token(Id, TokenType.Image, ParentId, Revision);
