using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>The lazily-materialized INITIAL contiguous block of an identifier series, chosen atomically with the first successful send that actually consumes an identifier.</summary>
/// <remarks>
/// Planning a send leaves this absent; the range lands together with the entity update
/// (Range + LastAssigned + Next all advance) and exactly one <c>Assigned</c> record for the chosen
/// number, in the same atomic tx. Subsequent consumptions draw from the server's shared final-number
/// authority, which is NOT this range — the range is a (possibly already exhausted) initial block, so
/// consumers MUST NOT assume <c>LastAssigned</c> equals the authority's counter.
/// </remarks>
public sealed record AssignedRangeDto
{
    /// <summary>The initial block's low bound, e.g. "BND-0001".</summary>
    [JsonPropertyName("from")]
    public required string From { get; init; }

    /// <summary>The initial block's high bound, e.g. "BND-1000".</summary>
    [JsonPropertyName("to")]
    public required string To { get; init; }

    /// <summary>The initial block's capacity (to − from + 1).</summary>
    [JsonPropertyName("last")]
    public required long Last { get; init; }

    /// <summary>Which initial bundle the range was snapshotted from (the "active" bundle at first-send time).</summary>
    [JsonPropertyName("bundleName")]
    public required string BundleName { get; init; }

    /// <summary>The representative consumed immediately on the first send — constant across concurrent calls (first-range-wins determinism).</summary>
    [JsonPropertyName("finalNumber")]
    public required int FinalNumber { get; init; }
}
