namespace Lornetec.Docx.ChangeList.Models.Tokens;

/// <summary>
/// A token indicating the end point of a move section.
/// </summary>
internal sealed record MoveToRangeEndToken(TokenId Id, TokenId ParentId) : Token(Id, TokenType.MoveRangeToken, ParentId)
{
    /// <summary>
    /// Lacking a move name, the end marker prints only its Id.
    /// </summary>
    public override string ToString()
    {
        return $"{nameof(MoveToRangeEndToken)}<{Id}>";
    }
}
