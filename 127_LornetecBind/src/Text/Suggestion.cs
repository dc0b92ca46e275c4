using Lornetec.Bind.Types;

namespace Lornetec.Bind.Text;

/// <summary>
/// One <c>/bind suggest</c> nomination - the term, named with its corpus counts, a
/// snippet, the configured term that already covers it and the reason it was demoted.
/// </summary>
public sealed record Suggestion(
    string Id,
    string Text,
    int Occurrences,
    int Documents,
    string Snippet,
    string? CoveredBy,
    SuppressionReason? DemotedBy)
{
    /// <summary>
    /// The distinct shapes the term takes across the corpus (<c>Baxter</c>,
    /// <c>Baxter’s</c>), empty for the single-shaped term.
    /// </summary>
    public IReadOnlyList<string> Variants { get; init; } = [];

    /// <summary>Whether the term is a staged candidate - not demoted.</summary>
    public bool Staged => DemotedBy is null;
}
