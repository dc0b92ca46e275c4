using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// The dump format of a matter. The properties are declared in this order: <c>format</c>,
/// <c>version</c>, <c>revision</c>, <c>matter</c>, <c>base</c>, <c>baked</c>.
/// </summary>
public sealed record MatterDump
{
    /// <summary>
    /// Not required, so a dump without "format" still reads and keeps this default.
    /// </summary>
    [JsonPropertyName("format")]
    public string Format { get; init; } = "bind-dump";

    [JsonPropertyName("version")]
    public required int Version { get; init; }

    [JsonPropertyName("revision")]
    public required int Revision { get; init; }

    [JsonPropertyName("matter")]
    public required Matter Matter { get; init; }

    /// <summary>
    /// Required like Matter, so a dump missing either one fails to deserialize.
    /// </summary>
    [JsonPropertyName("base")]
    public required Matter Base { get; init; }

    [JsonPropertyName("baked")]
    public required IReadOnlyList<string> Baked { get; init; }
}
