/*
 * Holds the outcome of one generate run as an immutable record serialized with System.Text.Json.
 * It carries the record id, the sha256 string and the page count, plus nested manifest,
 * verification, validation, bookmark, index and coverage data.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types
{
    public sealed record GenerateResultDto
    {
        [JsonPropertyName("generateRecordId")]
        public required string GenerateRecordId { get; init; }
        [JsonPropertyName("sha256")]
        public required string Sha256 { get; init; }
        [JsonPropertyName("pages")]
        public required int Pages { get; init; }
        [JsonPropertyName("manifest")]
        public required ManifestDto Manifest { get; init; }
        [JsonPropertyName("verification")]
        public required VerificationDto Verification { get; init; }
        [JsonPropertyName("validation")]
        public required ValidationReportDto Validation { get; init; }
        [JsonPropertyName("bookmarks")]
        public required IReadOnlyList<GenerateResultBookmarkDto> Bookmarks { get; init; }
        [JsonPropertyName("index")]
        public required IReadOnlyList<IndexRowDto> Index { get; init; }
        [JsonPropertyName("coverage")]
        public required CoverageDto Coverage { get; init; }
        /// <summary>
        /// LinkWarnings and StandIn are the only optional members, and a null value is left out of
        /// the JSON rather than written as null. Every other member is required and must be set
        /// when the record is constructed.
        /// </summary>
        [JsonPropertyName("linkWarnings")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public IReadOnlyList<LinkWarningDto>? LinkWarnings { get; init; }
        [JsonPropertyName("standIn")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public GenerateResultStandInDto? StandIn { get; init; }
    }
}
