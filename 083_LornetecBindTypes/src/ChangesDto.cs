/*
 * Carries a change report as JSON: a FromFinal number, six required lists of change items and a
 * required concordance, plus optional identifier rows and resend targets. Required members must be
 * set in every object initializer, and System.Text.Json rejects incoming JSON that lacks them.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record ChangesDto
{
    [JsonPropertyName("fromFinal")]
    public required int FromFinal { get; init; }

    [JsonPropertyName("added")]
    public required IReadOnlyList<ChangeItemDto> Added { get; init; }

    [JsonPropertyName("removed")]
    public required IReadOnlyList<ChangeItemDto> Removed { get; init; }

    [JsonPropertyName("struckOut")]
    public required IReadOnlyList<ChangeItemDto> StruckOut { get; init; }

    [JsonPropertyName("newVersions")]
    public required IReadOnlyList<ChangeItemDto> NewVersions { get; init; }

    [JsonPropertyName("redactionChanges")]
    public required IReadOnlyList<ChangeItemDto> RedactionChanges { get; init; }

    [JsonPropertyName("libraryChanges")]
    public required IReadOnlyList<ChangeItemDto> LibraryChanges { get; init; }

    [JsonPropertyName("concordance")]
    public required IReadOnlyList<ConcordanceRowDto> Concordance { get; init; }

    /// <summary>
    /// WhenWritingNull only affects output: a null list leaves the key out, while an empty list is
    /// still written as [].
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("identifiers")]
    public IReadOnlyList<IdentifierRowDto>? Identifiers { get; init; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("resendTo")]
    public IReadOnlyList<string>? ResendTo { get; init; }
}
