/*
 * Describes one pattern as a JSON record with a required id, name, source and list of forms, plus
 * an optional kind, whole-word and case flags, check, regex and embedded tests.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
namespace Lornetec.Bind.Types;

public sealed record PatternDto
{
    [JsonPropertyName("id")]
    public required string Id { get; init; }
    [JsonPropertyName("name")]
    public required string Name { get; init; }
    [JsonPropertyName("source")]
    public required PatternSource Source { get; init; }
    /// <summary>
    /// The nullable members from here on are left out of serialized JSON when null, so an unset
    /// option is absent rather than written as null.
    /// </summary>
    [JsonPropertyName("kind"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public PatternKind? Kind { get; init; }
    /// <summary>
    /// Only the list itself is required; an empty list still satisfies it.
    /// </summary>
    [JsonPropertyName("forms")]
    public required IReadOnlyList<string> Forms { get; init; }
    [JsonPropertyName("wholeWord"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? WholeWord { get; init; }
    [JsonPropertyName("matchCase"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? MatchCase { get; init; }
    [JsonPropertyName("check"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public PatternCheck? Check { get; init; }
    [JsonPropertyName("regex"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Regex { get; init; }
    [JsonPropertyName("tests"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public PatternTestsDto? Tests { get; init; }
}
