namespace Lornetec.Docx.ChangeList.Models.Tokens;

/// <summary>
/// A token indicating the start point of a move section.
/// </summary>
/// <param name="MoveName">Name of the move that this start corresponds to. It is not descriptive</param>
internal sealed record MoveToRangeStartToken(TokenId Id, TokenId ParentId, string MoveName) : Token(Id, TokenType.MoveRangeToken, ParentId)
{
    /// <summary>
    /// All move markers share TokenType.MoveRangeToken; only the record type tells from and to
    /// apart.
    /// </summary>
    public override string ToString()
    {
        return $"{nameof(MoveToRangeStartToken)}<{MoveName}, {Id}>";
    }
}
