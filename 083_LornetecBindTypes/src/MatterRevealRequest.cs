using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

#pragma warning disable CL0002
/// <summary>
/// Body for revealing a location. Reading fails without "location".
/// </summary>
public sealed record MatterRevealRequest
{
    /// <summary>Attachment location to reveal (machine path or share).</summary>
    [JsonPropertyName("location")]
    public required MatterLocationDto Location { get; init; }
}
#pragma warning restore
