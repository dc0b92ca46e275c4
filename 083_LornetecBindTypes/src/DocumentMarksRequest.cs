namespace Lornetec.Bind.Types;

using System.Text.Json.Serialization;

/// <summary>
/// Request body for <c>POST /bind/{cid}/v1/bundles/{bundleId}/documents/marks</c> — reads one
/// document's marks out of a bundle, pinned to the version the client last fetched. Returns
/// <c>409 STALE_SOURCE</c> when <see cref="SourceVersion"/> is not the bundle's current revision;
/// returns an empty list for a document that was never checked out (no redaction state yet).
/// </summary>
public sealed record class DocumentMarksRequest
{
    /// <summary>The bundle-local document id to read marks for (not the per-document <c>did</c> header).</summary>
    [JsonPropertyName("documentId")]
    public required string DocumentId { get; init; }

    /// <summary>
    /// Must equal the bundle's current revision. After a 409 STALE_SOURCE, refetch to get the new
    /// revision; resending the same number fails the same way.
    /// </summary>
    [JsonPropertyName("sourceVersion")]
    public required int SourceVersion { get; init; }
};
