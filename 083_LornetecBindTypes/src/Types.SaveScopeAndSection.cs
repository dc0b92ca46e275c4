/*
 * JSON wire records for saving a matter, reporting whether the save succeeded, pointing at an
 * operation scope, and describing document sections. The save result is a two-case union whose
 * case is declared by the value of its "ok" property, so each concrete result record defaults Ok
 * to the value of its own case. Optional properties are left out of the written JSON when null
 * rather than written as null.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

#pragma warning disable 1591

namespace Lornetec.Bind.Types
{
    public sealed record SaveMatterDto
    {
        [JsonPropertyName("name")]
        public required string Name { get; init; }

        [JsonPropertyName("reference")]
        public required string Reference { get; init; }

        [JsonPropertyName("location")]
        public required MatterLocationDto Location { get; init; }
    }

    /// <summary>
    /// The converter is registered on the abstract base, so results should be serialized and
    /// deserialized as SaveResultDto for the "ok" case mapping to apply.
    /// </summary>
    [JsonConverter(typeof(JsonUnionConverter<SaveResultDto>))]
    [JsonUnionCase(typeof(SaveResultOkDto), Property = "ok", Value = "true")]
    [JsonUnionCase(typeof(SaveResultNotOkDto), Property = "ok", Value = "false")]
    public abstract record SaveResultDto;

    public sealed record SaveResultNotOkDto : SaveResultDto
    {
        [JsonPropertyName("ok")]
        public bool Ok { get; init; } = false;

        [JsonPropertyName("refused")]
        public required RefusalDto Refused { get; init; }
    }

    public sealed record SaveResultOkDto : SaveResultDto
    {
        [JsonPropertyName("ok")]
        public bool Ok { get; init; } = true;
    }

    public sealed record ScopeRefDto
    {
        [JsonPropertyName("scope")]
        public required OperationScope Scope { get; init; }

        /// <summary>
        /// This and the next three properties are nullable and dropped from output when null, so a
        /// reference carries only the identifiers actually set.
        /// </summary>
        [JsonPropertyName("bundleId")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? BundleId { get; init; }

        [JsonPropertyName("documentId")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? DocumentId { get; init; }

        [JsonPropertyName("sourceVersion")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public int? SourceVersion { get; init; }

        [JsonPropertyName("page")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public int? Page { get; init; }
    }

    public sealed record Section
    {
        [JsonPropertyName("id")]
        public required string Id { get; init; }

        [JsonPropertyName("title")]
        public required string Title { get; init; }

        [JsonPropertyName("numbering")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? Numbering { get; init; }

        [JsonPropertyName("party")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? Party { get; init; }

        /// <summary>
        /// Typed as object, so System.Text.Json writes each child by its runtime type and reads
        /// children back as JsonElement values.
        /// </summary>
        [JsonPropertyName("children")]
        public required IReadOnlyList<object> Children { get; init; }
    }

    public sealed record SectionFilesDto
    {
        [JsonPropertyName("title")]
        public required string Title { get; init; }

        [JsonPropertyName("files")]
        public required int Files { get; init; }
    }
}
