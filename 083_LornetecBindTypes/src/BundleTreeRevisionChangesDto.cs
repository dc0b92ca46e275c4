/*
 * Required pair of added and removed counts; both keys are always written, zeros included.
 */
using System.Text.Json.Serialization;
namespace Lornetec.Bind.Types;

public sealed record BundleTreeRevisionChangesDto
{
    [JsonPropertyName("added")]
    public required int Added { get; init; }

    [JsonPropertyName("removed")]
    public required int Removed { get; init; }
}
