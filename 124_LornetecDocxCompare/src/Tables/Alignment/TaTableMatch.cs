namespace Lornetec.Docx.Compare.Tables.Alignment;

/// <summary>
/// Result of paring up a table on the left with a table on the right.
/// </summary>
internal sealed record TaTableMatch(TaBodyTable Left, TaBodyTable Right, int MatchingTextLength)
{
    /// <summary>
    /// The table on the left body.
    /// </summary>
    public TaBodyTable Left { get; init; } = Left;

    /// <summary>
    /// The table on the right body.
    /// </summary>
    public TaBodyTable Right { get; init; } = Right;

    /// <summary>
    /// The length of text used to pair up the two tables.
    /// </summary>
    public int MatchingTextLength { get; init; } = MatchingTextLength;
}
