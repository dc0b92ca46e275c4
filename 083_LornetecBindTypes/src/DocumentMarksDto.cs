using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>The marks derived from a document version: the document's identity and title, the
/// bundles the marks belong to, and the marks themselves.</summary>
public sealed record DocumentMarksDto
{
    /// <summary>
    /// System.Text.Json rejects a payload missing any required member here, while rederiving and
    /// kept may be left out.
    /// </summary>
    [JsonPropertyName("documentId")]
    public required string DocumentId { get; init; }

    /// <summary>
    /// This has the same type and JSON name as DocumentDetailVersionDto.SourceVersion, so a payload
    /// can be matched to its version row.
    /// </summary>
    [JsonPropertyName("sourceVersion")]
    public required int SourceVersion { get; init; }

    [JsonPropertyName("documentTitle")]
    public required string DocumentTitle { get; init; }

    /// <summary>The bundles the marks belong to, each an identifier paired with its
    /// human-readable name.</summary>
    [JsonPropertyName("bundles")]
    public required IReadOnlyList<DocumentMarksBundleDto> Bundles { get; init; }

    /// <summary>The bindable marks.</summary>
    [JsonPropertyName("marks")]
    public required IReadOnlyList<DocumentMarksMarkDto> Marks { get; init; }

    /// <summary>True while the marks are still being re-derived, so more marks may follow.
    /// Absent otherwise.</summary>
    [JsonPropertyName("rederiving")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? Rederiving { get; init; }

    /// <summary>How many of `marks` were kept from the prior batch while `rederiving` is in
    /// progress. Absent otherwise.</summary>
    [JsonPropertyName("kept")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? Kept { get; init; }
}
