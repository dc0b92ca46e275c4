using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

#pragma warning disable CL0002
/// <summary>
/// Body for dropping a recent location. Reading fails without "location".
/// </summary>
public sealed record MatterRemoveRecentRequest
{
    /// <summary>
    /// The exact location entry to drop (by Equals — path + kind).
    /// </summary>
    [JsonPropertyName("location")]
    public required MatterLocationDto Location { get; init; }
}
#pragma warning restore
