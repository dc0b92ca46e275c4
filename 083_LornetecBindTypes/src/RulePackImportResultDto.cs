/*
 * Models an import outcome as a union whose concrete record is picked by the "ok" property, "true"
 * or "false"; the error record pairs a path with a key.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types
{
[JsonUnionCase(typeof(RulePackImportResultOkDto), Property = "ok", Value = "true")]
[JsonUnionCase(typeof(RulePackImportResultNotOkDto), Property = "ok", Value = "false")]
[JsonConverter(typeof(JsonUnionConverter<RulePackImportResultDto>))]
public abstract record RulePackImportResultDto;


public sealed record RulePackImportResultErrorDto
{
  [JsonPropertyName("path")] public required string Path { get; init; }
  [JsonPropertyName("key")] public required string Key { get; init; }
}
}
