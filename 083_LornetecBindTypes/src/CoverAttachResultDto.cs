/*
 * A cover-attach result read and written as a JSON union, where the ok property's value, true or
 * false, picks the subtype.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

[JsonUnionCase(typeof(CoverAttachResultOkDto), Property = "ok", Value = "true")]
[JsonUnionCase(typeof(CoverAttachResultNotOkDto), Property = "ok", Value = "false")]
[JsonConverter(typeof(JsonUnionConverter<CoverAttachResultDto>))]
public abstract record CoverAttachResultDto;

public sealed record CoverAttachResultNotOkDto : CoverAttachResultDto
{
    [JsonPropertyName("ok")]
    public bool Ok { get; init; } = false;

    [JsonPropertyName("problems")]
    public required IReadOnlyList<CoverProblemDto> Problems { get; init; }
}
