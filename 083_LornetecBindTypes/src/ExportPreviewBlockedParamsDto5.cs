/*
 * Pairs a required term string with a nested Where object, both mapped to JSON keys.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record ExportPreviewBlockedParamsDto5
{
    [JsonPropertyName("term")]
    public required string Term { get; init; }

    [JsonPropertyName("where")]
    public required ExportPreviewBlockedParamsDto5Where Where { get; init; }
}
