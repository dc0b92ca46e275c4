namespace Lornetec.Bind.Engine.Views.Numbering;

/// <summary>
/// The values a pattern's <c>party</c>, <c>submission</c>, <c>sub</c> and
/// <c>volume</c> tokens are filled from.
/// </summary>
internal sealed record IdentifierTokens
{
    /// <summary>No values: every token falls back to its default.</summary>
    public static readonly IdentifierTokens None = new();

    public string? Party { get; init; }

    public string? Submission { get; init; }

    /// <summary>
    /// Written at the sub token, or appended to the label's end when the pattern has none.
    /// </summary>
    public string? Sub { get; init; }

    public long? Volume { get; init; }
}
