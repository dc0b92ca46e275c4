namespace Lornetec.Bind.Types;

using System.Text.Json.Serialization;

/// <summary>
/// Result of <c>POST /source/preview</c>. Reports what a Source would expand
/// to without committing any state — the preflight shown before Ratify.
/// Fields: total, byType, unsupported, passwordProtected, alreadyInLibrary,
/// filteredOut.
/// </summary>
public sealed record SourcePreviewDto
{
    /// <summary>
    /// Every property is required, so System.Text.Json rejects a payload that omits any of them
    /// instead of defaulting it.
    /// </summary>
    [JsonPropertyName("total")]
    public required int Total { get; init; }

    [JsonPropertyName("byType")]
    public required IReadOnlyList<SourcePreviewByTypeDto> ByType { get; init; }

    [JsonPropertyName("unsupported")]
    public required IReadOnlyList<SourcePreviewUnsupportedDto> Unsupported { get; init; }

    [JsonPropertyName("passwordProtected")]
    public required IReadOnlyList<SourcePreviewPasswordProtectedDto> PasswordProtected { get; init; }

    /// <summary>
    /// AlreadyInLibrary and FilteredOut are bare counts, while Unsupported and PasswordProtected
    /// name each document.
    /// </summary>
    [JsonPropertyName("alreadyInLibrary")]
    public required int AlreadyInLibrary { get; init; }

    [JsonPropertyName("filteredOut")]
    public required int FilteredOut { get; init; }
}

public sealed record SourcePreviewUnsupportedDto
{
    [JsonPropertyName("name")]
    public required string Name { get; init; }
}

public sealed record SourcePreviewPasswordProtectedDto
{
    [JsonPropertyName("name")]
    public required string Name { get; init; }
}
