#nullable enable

namespace Lornetec.Bind.Types;

using System.Collections.Generic;
using System.Text.Json.Serialization;

/// <summary>
/// One failure on one document page. ReasonKey is a plain string, so codes this build does not know
/// still deserialize unchanged; match it against BindVerificationReasonKey values without treating
/// that set as closed. Page is 1-based, so page 1 is UI index 0.
/// </summary>
public sealed record VerificationFailureDto
{
    /// <summary>
    /// The title of the document that the failure applies to, always present. For documents
    /// with an entryId matching the package's favorites.json, this is the user-configured title
    /// from favorites.json — which the BIND editor uses to align it with the binder page, so
    /// renaming a document in favorites.json renames it everywhere in the binder. Otherwise,
    /// it is the PDF's own metadata title, or a caller-provided default when that's empty.
    /// </summary>
    [JsonPropertyName("documentTitle")]
    public required string DocumentTitle { get; init; }

    /// <summary>
    /// The 1-based page number of the page the failure refers to — not the smaller 0-based index UI clients use internally.
    /// </summary>
    [JsonPropertyName("page")]
    public required int Page { get; init; }

    /// <summary>
    /// The reason this failure was reported, also known as the error code. A stable,
    /// machine-readable identifier — see <see cref="BindVerificationReasonKey"/> for the
    /// well-known values the system can emit. More will be added, and emitting &apos;unknown&apos; indicates
    /// a bug.
    /// </summary>
    [JsonPropertyName("reasonKey")]
    public required string ReasonKey { get; init; }

    /// <summary>
    /// Values used to make a nicer error message for the reason reported.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("params")]
    public IReadOnlyDictionary<string, string>? Params { get; init; }
}
