/*
 * Immutable record holding two required lists of pattern strings, serialized as on and alwaysOn.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record DefaultPatternsDto
{
    [JsonPropertyName("on")]
    public required IReadOnlyList<string> On { get; init; }

    [JsonPropertyName("alwaysOn")]
    public required IReadOnlyList<string> AlwaysOn { get; init; }
}
