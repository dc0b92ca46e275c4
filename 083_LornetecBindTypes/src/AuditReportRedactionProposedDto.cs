/*
 * Immutable records that System.Text.Json reads and writes under the short camelCase names in
 * their attributes. A save request carries a target, its sections and a path, and its response
 * returns only a job identifier string. The source record describes one entry: identifiers,
 * labels, a source reference with name and version, a hash string and who added it and when. Its
 * last three properties are optional and left out of written JSON when null.
 */
using System.Collections.Generic;
using scg = global::System.Collections.Generic;
#nullable enable
namespace Lornetec.Bind.Types
{
    public sealed record AuditRedactionProposedDto
    {
        [global::System.Text.Json.Serialization.JsonPropertyName("by")]
        public required string By { get; init; }

        [global::System.Text.Json.Serialization.JsonPropertyName("at")]
        public required string At { get; init; }
    }

    /// <summary>
    /// Each property is a required member, so code must set all three when creating the record, and
    /// System.Text.Json fails to read JSON that lacks any of them.
    /// </summary>
    public sealed record AuditSaveReportRequest
    {
        [global::System.Text.Json.Serialization.JsonPropertyName("target")]
        public required AuditTargetDto Target { get; init; }

        [global::System.Text.Json.Serialization.JsonPropertyName("sections")]
        public required IReadOnlyList<AuditSection> Sections { get; init; }

        [global::System.Text.Json.Serialization.JsonPropertyName("path")]
        public required string Path { get; init; }
    }

    public sealed record AuditSaveReportResponse
    {
        [global::System.Text.Json.Serialization.JsonPropertyName("jobId")]
        public required string JobId { get; init; }
    }

    public sealed record AuditSourceDto
    {
        [global::System.Text.Json.Serialization.JsonPropertyName("entryId")]
        public required string EntryId { get; init; }

        [global::System.Text.Json.Serialization.JsonPropertyName("documentId")]
        public required string DocumentId { get; init; }

        [global::System.Text.Json.Serialization.JsonPropertyName("title")]
        public required string Title { get; init; }

        [global::System.Text.Json.Serialization.JsonPropertyName("label")]
        public required string Label { get; init; }

        [global::System.Text.Json.Serialization.JsonPropertyName("source")]
        public required SourceRef Source { get; init; }

        [global::System.Text.Json.Serialization.JsonPropertyName("sourceName")]
        public required string SourceName { get; init; }

        /// <summary>
        /// This is the only numeric property here, so it is written as a JSON number while the
        /// others are strings or objects.
        /// </summary>
        [global::System.Text.Json.Serialization.JsonPropertyName("sourceVersion")]
        public required int SourceVersion { get; init; }

        [global::System.Text.Json.Serialization.JsonPropertyName("sha256")]
        public required string Sha256 { get; init; }

        [global::System.Text.Json.Serialization.JsonPropertyName("addedBy")]
        public required string AddedBy { get; init; }

        [global::System.Text.Json.Serialization.JsonPropertyName("addedAt")]
        public required string AddedAt { get; init; }

        /// <summary>
        /// When null, the property is left out of the output instead of being written as null;
        /// reading JSON without it leaves it null.
        /// </summary>
        [global::System.Text.Json.Serialization.JsonPropertyName("unlocked")]
        [global::System.Text.Json.Serialization.JsonIgnore(Condition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public AuditSourceUnlockedDto? Unlocked { get; init; }

        /// <summary>
        /// The nullable flag has three states: true, false, or null, and null is left out when
        /// writing.
        /// </summary>
        [global::System.Text.Json.Serialization.JsonPropertyName("permissionsRemoved")]
        [global::System.Text.Json.Serialization.JsonIgnore(Condition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public bool? PermissionsRemoved { get; init; }

        [global::System.Text.Json.Serialization.JsonPropertyName("missingAtSource")]
        [global::System.Text.Json.Serialization.JsonIgnore(Condition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public bool? MissingAtSource { get; init; }
    }
}
#nullable restore
