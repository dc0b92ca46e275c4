using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>Filters which packs to enumerate: just the active id, or all.</summary>
public sealed record RulePacksListRequest
{
    /// <summary>"all" or "activeOnly"; null defaults server-side.</summary>
    [JsonPropertyName("include")]
    public string? Include { get; init; } = "all";
}
