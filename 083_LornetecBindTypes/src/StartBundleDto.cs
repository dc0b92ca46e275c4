namespace Lornetec.Bind.Types;

using System.Text.Json.Serialization;

public sealed record StartBundleDto // VERY IMPORTANT: serialization system will fail if this is anything other than a class type.
{
    [JsonPropertyName("bundleId")]
    public required string BundleId { get; init; }

    [JsonPropertyName("name")]
    public required string Name { get; init; }

    [JsonPropertyName("state")]
    public required BundleState State { get; init; }

    /// <summary>
    /// Left out of the JSON when null, so clients must read a missing latestFinal as null. Every
    /// other field must be present when reading.
    /// </summary>
    [JsonPropertyName("latestFinal")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? LatestFinal { get; init; }

    [JsonPropertyName("pendingCount")]
    public required int PendingCount { get; init; }
}
