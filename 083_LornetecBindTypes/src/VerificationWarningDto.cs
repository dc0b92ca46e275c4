#nullable enable

namespace Lornetec.Bind.Types;

using System.Collections.Generic;
using System.Text.Json.Serialization;

/// <summary>
/// A page-level warning. Only DocumentTitle, Page and ReasonKey are required. EntryId,
/// SourceVersion and Rects are optional and left out of the JSON when null, so result files lacking
/// them still deserialize. To name the document, use the favorites.json title for SourceVersion
/// when present, otherwise DocumentTitle. Rects can be null for reason keys that are not
/// pixel-like, so readers must check it before highlighting. Page is 1-based: a warning on page 3
/// maps to UI index 2.
/// </summary>
public sealed record VerificationWarningDto
{
    /// <summary>
    /// The entryId of the favorites-document entry whose scanning is being reported,
    /// when known. JSON result files written before entryId was added omit this.
    /// </summary>
    [JsonPropertyName("entryId")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? EntryId { get; init; }

    /// <summary>
    /// The sourceVersion of the favorites-document entry this warning applies to, from when
    /// the warning was reported — the same sourceVersion identifying the document throughout
    /// the API (the output document's, the favorites entry's, etc.). Omitted when the sidecar
    /// predates per-file source versions, or when the document was blacked out outside the
    /// zip (identified via the document's path). When present, takes precedence over
    /// <see cref="DocumentTitle"/> for naming the document — favorites.json gives each
    /// sourceVersion its own title.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("sourceVersion")]
    public int? SourceVersion { get; init; }

    /// <summary>
    /// The title of the document that the warning applies to, always present. For documents
    /// with an entryId matching the package's favorites.json, this is the user-configured title
    /// from favorites.json — which the BIND editor uses to align it with the binder page, so
    /// renaming a document in favorites.json renames it everywhere in the binder. Otherwise,
    /// it is the PDF's own metadata title, or a caller-provided default when that's empty.
    /// </summary>
    [JsonPropertyName("documentTitle")]
    public required string DocumentTitle { get; init; }

    /// <summary>
    /// The 1-based page number of the page the warning refers to — not the smaller 0-based index UI clients use internally.
    /// </summary>
    [JsonPropertyName("page")]
    public required int Page { get; init; }

    /// <summary>
    /// The reason this warning was reported, also known as the error code. A stable,
    /// machine-readable identifier — see <see cref="VerificationWarningReasonKey"/> for the
    /// well-known values the system can emit. More will be added, and emitting &apos;unknown&apos;
    /// indicates a bug. Every current warning is a pixel-like reason; pixel-like warnings carry
    /// a non-empty <see cref="Rects"/> pointing in the same direction. Prefer emitting &apos;unknown&apos;
    /// over failing closed if classification produces something outside the case analysis.
    /// </summary>
    [JsonPropertyName("reasonKey")]
    public required VerificationWarningReasonKey ReasonKey { get; init; }

    /// <summary>
    /// The rectangle on the page to highlight. When <see cref="ReasonKey"/> names a
    /// pixel-like reason (anything ending in &apos;:pixel-like&apos;), this is non-empty,
    /// running along the long direction of the detected line: horizontal for
    /// &apos;horizontal:pixel-like&apos;, vertical for &apos;vertical:pixel-like&apos;. Other
    /// reason keys may omit it.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("rects")]
    public IReadOnlyList<PdfRect>? Rects { get; init; }
}
