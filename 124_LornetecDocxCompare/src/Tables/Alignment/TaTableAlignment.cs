using System.Collections.Generic;

namespace Lornetec.Docx.Compare.Tables.Alignment;

/// <summary>
/// Result of pairing up tables between left and right bodies.
/// </summary>
internal sealed record TaTableAlignment(IReadOnlyList<TaTableMatch> TableMatches)
{
    /// <summary>
    /// Paired tables.
    /// </summary>
    public IReadOnlyList<TaTableMatch> TableMatches { get; init; } = TableMatches;
}
