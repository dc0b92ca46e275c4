using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// A PDF bookmark emitted by the Generate stage, carrying <c>page</c>/<c>level</c>
/// as written into the produced PDF.
/// </summary>
public sealed record GenerateResultBookmarkDto
{
    [JsonPropertyName("title")]
    public required string Title { get; init; }

    [JsonPropertyName("page")]
    public required int Page { get; init; }

    [JsonPropertyName("level")]
    public required int Level { get; init; }

    /// <summary>
    /// Only optional member: left out of the output when null, and read back as null when the key
    /// is missing.
    /// </summary>
    [JsonPropertyName("entryId")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? EntryId { get; init; }
}
