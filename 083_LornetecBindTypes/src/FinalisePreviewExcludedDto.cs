using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// One entry a finalise preview would exclude.
/// </summary>
public sealed record FinalisePreviewExcludedDto
{
    /// <summary>The excluded entry's id.</summary>
    [JsonPropertyName("entryId")]
    public required string EntryId { get; init; }

    /// <summary>
    /// The entry's title.
    /// </summary>
    [JsonPropertyName("title")]
    public required string Title { get; init; }

    /// <summary>
    /// Why the entry would be excluded. Omitted when null.
    /// </summary>
    [JsonPropertyName("reason")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Reason { get; init; }
}
