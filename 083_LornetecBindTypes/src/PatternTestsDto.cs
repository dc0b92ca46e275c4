/*
 * Pairs two required string lists, mustMatch and mustNotMatch, which a pattern carries as its
 * optional tests.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record PatternTestsDto
{
    [JsonPropertyName("mustMatch")]
    public required IReadOnlyList<string> MustMatch { get; init; }

    [JsonPropertyName("mustNotMatch")]
    public required IReadOnlyList<string> MustNotMatch { get; init; }
}
