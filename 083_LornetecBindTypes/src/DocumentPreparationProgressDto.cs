/*
 * Carries a preparation progress count as two required integers, serialized as "done" and "total".
 */
namespace Lornetec.Bind.Types;

using System.Text.Json.Serialization;

public sealed record DocumentPreparationProgressDto
{
    [JsonPropertyName("done")]
    public required int Done { get; init; }

    [JsonPropertyName("total")]
    public required int Total { get; init; }
}
