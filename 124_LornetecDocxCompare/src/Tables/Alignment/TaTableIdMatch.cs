namespace Lornetec.Docx.Compare.Tables.Alignment;

/// <summary>
/// Pairs tables by id rather than by element. MatchingTextLength records how much text the pairing
/// relied on.
/// </summary>
internal sealed record TaTableIdMatch(string LeftId, string RightId, int MatchingTextLength)
{
    /// <summary>
    /// Left table id for a matched table pair.
    /// </summary>
    public string LeftId { get; init; } = LeftId;

    /// <summary>
    /// Right table id for a matched table pair.
    /// </summary>
    public string RightId { get; init; } = RightId;

    /// <summary>
    /// Matching text length between a left and right table.
    /// </summary>
    public int MatchingTextLength { get; init; } = MatchingTextLength;
}
