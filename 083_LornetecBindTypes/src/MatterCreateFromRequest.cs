/*
 * A request payload whose only field is a required location.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record MatterCreateFromRequest
{
    [JsonPropertyName("location")]
    public required MatterLocationDto Location { get; init; }
}
