using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// The slice of documents one output covers: where it starts, where it ends, and the document named at
/// each end.
/// </summary>
public sealed record ExportFileRangeDto
{
    /// <summary>
    /// Where the slice starts.
    /// </summary>
    [JsonPropertyName("from")]
    public required string From { get; init; }

    /// <summary>
    /// Where the slice ends.
    /// </summary>
    [JsonPropertyName("to")]
    public required string To { get; init; }

    /// <summary>
    /// The title of the first document in the slice.
    /// </summary>
    [JsonPropertyName("firstTitle")]
    public required string FirstTitle { get; init; }

    /// <summary>
    /// The title of the last document in the slice.
    /// </summary>
    [JsonPropertyName("lastTitle")]
    public required string LastTitle { get; init; }
}
