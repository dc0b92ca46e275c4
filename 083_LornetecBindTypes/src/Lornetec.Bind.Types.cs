using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Summary of what a pack operation would include.
/// </summary>
public sealed record PackPreviewDto
{
#nullable disable
    /// <summary>
    /// Draft documents that would be packed.
    /// </summary>
    [JsonPropertyName("documents")]
    public required int Documents { get; init; }
    /// <summary>
    /// Document versions that would be packed.
    /// </summary>
    [JsonPropertyName("versions")]
    public required int Versions { get; init; }
    /// <summary>
    /// Byte count of the data that would be packed.
    /// </summary>
    [JsonPropertyName("bytes")]
    public required long Bytes { get; init; }
    /// <summary>
    /// Redaction records that would be packed.
    /// </summary>
    [JsonPropertyName("redactions")]
    public required int Redactions { get; init; }
    /// <summary>
    /// Unlocked copies included in the preview.
    /// </summary>
    [JsonPropertyName("unlockedCopies")]
    public required IReadOnlyList<PackPreviewUnlockedCopyDto> UnlockedCopies { get; init; }
    /// <summary>
    /// Number of matter terms counted.
    /// </summary>
    [JsonPropertyName("matterTerms")]
    public required int MatterTerms { get; init; }
    /// <summary>
    /// Number of pending operations.
    /// </summary>
    [JsonPropertyName("pendingOperations")]
    public required int PendingOperations { get; init; }
    /// <summary>
    /// Number of history records.
    /// </summary>
    [JsonPropertyName("historyRecords")]
    public required int HistoryRecords { get; init; }
    /// <summary>
    /// Present when packing is blocked.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("blocked")]
    public PackPreviewBlockedDto Blocked { get; init; }
#nullable enable
}

/// <summary>
/// Unlocked copy summary included in pack previews.
/// </summary>
public sealed record PackPreviewUnlockedCopyDto
{
#nullable disable
    /// <summary>
    /// Both keys must be present or deserialization fails, though either may still be a JSON null.
    /// </summary>
    [JsonPropertyName("title")]
    public required string Title { get; init; }
    [JsonPropertyName("by")]
    public required string By { get; init; }
#nullable enable
}

/// <summary>
/// A paginated response envelope.
/// </summary>
/// <typeparam name="T">The item type.</typeparam>
public sealed record Page<T>
{
#nullable disable
    /// <summary>
    /// Required, so a payload without an "items" key fails to deserialize. An explicit JSON null
    /// still gets through because nullable checks are disabled here.
    /// </summary>
    [JsonPropertyName("items")]
    public required IReadOnlyList<T> Items { get; init; }
    /// <summary>
    /// Sent separately from Items and never checked against Items.Count here.
    /// </summary>
    [JsonPropertyName("total")]
    public required int Total { get; init; }
    /// <summary>
    /// Left out of the written JSON when null, so a reader must treat a missing "next" key the same
    /// as null.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("next")]
    public string Next { get; init; }
    /// <summary>
    /// Revision the page was read at.
    /// </summary>
    [JsonPropertyName("revision")]
    public required int Revision { get; init; }
    /// <summary>
    /// Ids that were removed.
    /// </summary>
    [JsonPropertyName("removedIds")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<string> RemovedIds { get; init; }
#nullable enable
}

/// <summary>
/// Geometry of a single page.
/// </summary>
public sealed record PageGeometryDto
{
#nullable disable
    /// <summary>
    /// Both boxes are required, so geometry missing either key fails to deserialize.
    /// </summary>
    [JsonPropertyName("mediaBox")]
    public required PdfRect MediaBox { get; init; }
    /// <summary>
    /// Kept independent of MediaBox, and nothing here checks that it lies within it.
    /// </summary>
    [JsonPropertyName("cropBox")]
    public required PdfRect CropBox { get; init; }
    /// <summary>
    /// Page rotation in degrees.
    /// </summary>
    [JsonPropertyName("rotation")]
    public required int Rotation { get; init; }
    /// <summary>
    /// SHA-256 hash associated with the page.
    /// </summary>
    [JsonPropertyName("sha256")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string Sha256 { get; init; }
    /// <summary>
    /// Images available for this page.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("images")]
    public IReadOnlyList<PageGeometryImageDto> Images { get; init; }
#nullable enable
}
