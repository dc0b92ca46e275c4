namespace Lornetec.Docx.ChangeList.Models.Tokens;

/// <summary>
/// A token indicating the end point of a move section.
/// </summary>
internal sealed record MoveFromRangeEndToken(TokenId Id, TokenId ParentId)
    : Token(Id, TokenType.MoveRangeToken, ParentId)
{
    /// <summary>
    /// An end marker has no move name, so only its Id appears.
    /// </summary>
    public override string ToString()
    {
        return $"{nameof(MoveFromRangeEndToken)}<{Id}>";
    }
}
