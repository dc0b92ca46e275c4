namespace Lornetec.Docx.ChangeList.Models.Tokens;

/// <summary>
/// A token indicating the start point of a move section.
/// </summary>
/// <param name="MoveName">Name of the move that this start corresponds to. It is not descriptive</param>
internal sealed record MoveFromRangeStartToken(TokenId Id, TokenId ParentId, string MoveName)
    : Token(Id, TokenType.MoveRangeToken, ParentId)
{
    /// <summary>
    /// MoveName is shown before Id so a start can be matched by eye to the other markers of the
    /// same move.
    /// </summary>
    public override string ToString()
    {
        return $"{nameof(MoveFromRangeStartToken)}<{MoveName}, {Id}>";
    }
};
