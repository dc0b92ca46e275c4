using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>Why a command was refused: a reason key clients branch on, with message parameters.</summary>
public sealed record RefusalDto
{
    [JsonPropertyName("reasonKey")]
    public required string ReasonKey { get; init; }

    [JsonPropertyName("params")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyDictionary<string, object?>? Params { get; init; }
}
