using System.Text.Json.Serialization;

namespace Lornetec.Bind.Text;

/// <summary>
/// An inclusive range of page numbers.
/// </summary>
/// <param name="First">The first page of the range.</param>
/// <param name="Last">The last page of the range.</param>
public readonly record struct PageRange(
    [property: JsonPropertyName("first")] int First,
    [property: JsonPropertyName("last")] int Last)
{
    /// <summary>The pages the range names, first through last.</summary>
    public IEnumerable<int> Pages() => Enumerable.Range(First, Math.Max(0, Last - First + 1));
}

/// <summary>
/// The structured outcome of one matcher preflight check. A FAILED check is a successful return: that is data to act on
/// (narrow the manifest, add exemptions, correct the request).
/// </summary>
/// <param name="CheckId">The stable identifier of the check that produced this result.</param>
/// <param name="Findings">The violations; empty means the check passed.</param>
/// <param name="Warnings">Non-blocking observations.</param>
public sealed record CheckResult(
    [property: JsonPropertyName("check_id")] string CheckId,
    [property: JsonPropertyName("findings")] IReadOnlyList<CheckFinding> Findings,
    [property: JsonPropertyName("warnings")] IReadOnlyList<CheckFinding> Warnings)
{
    /// <summary>Whether the check passed: no findings.</summary>
    public bool Passed => Findings.Count == 0;
}

/// <summary>
/// A typed, page-attributed check violation.
/// </summary>
/// <param name="Page">The page of the violation.</param>
/// <param name="Kind">What was found: the finding kind, the structural-object kind, or a named per-check condition.</param>
/// <param name="Where">The location in page space, when known.</param>
/// <param name="Detail">What exactly was found there.</param>
/// <param name="Within">The structural object the location lies in, when there is one.</param>
public sealed record CheckFinding(
    [property: JsonPropertyName("page")] int Page,
    [property: JsonPropertyName("kind")] string Kind,
    [property: JsonPropertyName("where")] Quad? Where,
    [property: JsonPropertyName("detail")] string Detail,
    [property: JsonPropertyName("within")] string? Within = null);
