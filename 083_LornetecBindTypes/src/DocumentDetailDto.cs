using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Full detail for one document: version history and the page-level provenance.
/// </summary>
public sealed record DocumentDetailDto
{
    /// <summary>
    /// Source-owned document revision; changes exactly when the identity set of this document's versions changes.
    /// </summary>
    [JsonPropertyName("revision")]
    public required int Revision { get; init; }

    /// <summary>
    /// The source/document ref.
    /// </summary>
    [JsonPropertyName("ref")]
    public required SourceRef Ref { get; init; }

    /// <summary>
    /// Every available source version, oldest first.
    /// </summary>
    [JsonPropertyName("versions")]
    public required IReadOnlyList<DocumentDetailVersionDto> Versions { get; init; }

    /// <summary>
    /// One entry per ingested source page version.
    /// </summary>
    [JsonPropertyName("pageOps")]
    public required IReadOnlyList<DocumentDetailPageOpDto> PageOps { get; init; }

    /// <summary>
    /// Each bundle's provenance per source, oldest first.
    /// </summary>
    [JsonPropertyName("entries")]
    public required IReadOnlyList<DocumentDetailEntryDto> Entries { get; init; }

    /// <summary>
    /// The document id.
    /// </summary>
    [JsonPropertyName("documentId")]
    public required string DocumentId { get; init; }

    /// <summary>
    /// The document display name. Unchanged by anchor-pinning.
    /// </summary>
    [JsonPropertyName("title")]
    public required string Title { get; init; }

    /// <summary>
    /// The adopted version's date label, nullable.
    /// </summary>
    [JsonPropertyName("date")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Date { get; init; }

    /// <summary>
    /// The source id, for the PDF endpoints.
    /// </summary>
    [JsonPropertyName("sourceId")]
    public required string SourceId { get; init; }

    /// <summary>
    /// The owning source's title, if resolvable.
    /// </summary>
    [JsonPropertyName("sourceName")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? SourceName { get; init; }

    /// <summary>
    /// Any file type; the app filters non-PDF.
    /// </summary>
    [JsonPropertyName("fileType")]
    public required FileType FileType { get; init; }

    /// <summary>
    /// The version in effect.
    /// </summary>
    [JsonPropertyName("adoptedVersion")]
    public required int AdoptedVersion { get; init; }

    /// <summary>
    /// The adopted version's page count.
    /// </summary>
    [JsonPropertyName("pageCount")]
    public required int PageCount { get; init; }

    /// <summary>
    /// Present when the source has newer versions than adopted.
    /// </summary>
    [JsonPropertyName("newerVersion")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? NewerVersion { get; init; }

    /// <summary>
    /// True when the source folder no longer exists on disk.
    /// </summary>
    [JsonPropertyName("missingAtSource")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? MissingAtSource { get; init; }

    /// <summary>
    /// The bundles — the id + status the updates panel uses.
    /// </summary>
    [JsonPropertyName("bundles")]
    public required IReadOnlyList<LibraryDocumentBundleDto> Bundles { get; init; }

    /// <summary>
    /// The anchor-pinning state, nullable.
    /// </summary>
    [JsonPropertyName("preparation")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public DocumentPreparationDto? Preparation { get; init; }

    /// <summary>
    /// Produces the same text as a record's built-in ToString, e.g. "DocumentDetailDto { Revision =
    /// 3, ... }". Record equality compares the list members by reference, so two instances
    /// deserialized separately with the same elements are not equal.
    /// </summary>
    public override string ToString()
    {
        var output = new StringBuilder();
#pragma warning disable CA1305 // Specify IFormatProvider
        // The type name is a fixed string, so renaming the record leaves the old name in this
        // text.
        output.Append("DocumentDetailDto");
        output.Append(" { ");
        // PrintMembers writes "Name = value" pairs separated by ", " and returns true only if it
        // wrote any. The space before the brace is added only then, so an empty member set gives "
        // { }". Numbers are formatted with the current culture, which is why CA1305 is suppressed.
        // List members print through their own ToString, so the text shows the list type rather
        // than its elements. Null optional members print with an empty value, although JSON omits
        // them.
        if (PrintMembers(output))
        {
            output.Append(' ');
        }
        output.Append('}');
        return output.ToString();
#pragma warning restore CA1305 // Specify IFormatProvider
    }
}
