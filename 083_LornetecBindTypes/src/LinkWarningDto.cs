using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Wire-safe link warning entry, with
/// <see cref="LinkWarningReason"/> as an enum. The <c>TargetDocumentId</c>
/// stays an opaque string.
/// </summary>
public sealed record LinkWarningDto
{
    /// <summary>Link entry id.</summary>
    [JsonPropertyName("entryId")]
    public required string EntryId { get; init; }

    /// <summary>Page where the link occurs.</summary>
    [JsonPropertyName("page")]
    public required int Page { get; init; }

    /// <summary>Target document identifier string (opaque).</summary>
    [JsonPropertyName("targetDocumentId")]
    public required string TargetDocumentId { get; init; }

    /// <summary>Why the link was classified as unresolved.</summary>
    [JsonPropertyName("reason")]
    public required LinkWarningReason Reason { get; init; }
}
