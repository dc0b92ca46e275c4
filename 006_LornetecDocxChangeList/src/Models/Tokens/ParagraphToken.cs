/*
 * Paragraph container of child tokens; its original and current paragraph indexes are both
 * nullable.
 */
using Lornetec.Utilities.NetStandard.Collections;

namespace Lornetec.Docx.ChangeList.Models.Tokens;

internal sealed record ParagraphToken(
    TokenId Id,
    TokenId ParentId,
    ImmutableList<Token> ChildTokens,
    int? OriginalParagraphIndex,
    int? CurrentParagraphIndex) : ContainerToken(Id, TokenType.Paragraph, ParentId, ChildTokens);
