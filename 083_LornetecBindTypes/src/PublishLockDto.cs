using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>The exclusive lock on a note — it may be published to by one hand at a time.</summary>
public sealed record PublishLockDto
{
    /// <summary>Who holds it.</summary>
    [JsonPropertyName("by")]
    public required string By { get; init; }

    /// <summary>The machine it is held from.</summary>
    [JsonPropertyName("machine")]
    public required string Machine { get; init; }

    /// <summary>When it was taken, as an ISO-8601 moment.</summary>
    [JsonPropertyName("takenAt")]
    public required string TakenAt { get; init; }
}
