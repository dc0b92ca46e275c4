namespace Lornetec.Bind.Types;

using System.Collections.Generic;
using System.Text.Json.Serialization;

/// <summary>Result of a term search.</summary>
public sealed record TermSearchResultDto
{
    /// <summary>Total hits found.</summary>
    [JsonPropertyName("total")]
    public required int Total { get; init; }

    /// <summary>Per-document per-region aggregate.</summary>
    [JsonPropertyName("documents")]
    public required IReadOnlyList<TermSearchDocumentDto> Documents { get; init; }

    /// <summary>Hit list.</summary>
    [JsonPropertyName("hits")]
    public required IReadOnlyList<TermSearchHitDto> Hits { get; init; }

    /// <summary>Documents that were not searched.</summary>
    [JsonPropertyName("notSearched")]
    public required IReadOnlyList<NotScannedDto> NotSearched { get; init; }

    /// <summary>Title hits. Skipped when null.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("inTitles")]
    public IReadOnlyList<TitleHitDto>? InTitles { get; init; }
}
