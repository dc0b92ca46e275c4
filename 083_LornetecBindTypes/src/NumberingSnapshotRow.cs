using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// One non-placeholder numbering-scheme entry in the locked numbering-inventory envelope (epic
/// 0019 spec:004) — the v2 rule the predecessor marked <c>X</c> on the 15.11.0 document.
/// </summary>
public sealed record NumberingSnapshotRow
{
    /// <summary>
    /// Stable identity of the numbering entry within its one-document snapshot only (the BLR
    /// <c>uniqueId</c> GUID) — never comparable across documents, versions or independent
    /// renders; cross-document duplicate detection uses <c>(Label, PageCount)</c>.
    /// </summary>
    [JsonPropertyName("entryId")]
    public required string EntryId { get; init; }

    /// <summary>
    /// The rendered <c>labelString</c> exactly as the document displays it (e.g.
    /// <c>"Schedule B69"</c>, <c>"13.2"</c>, <c>"34"</c>).
    /// </summary>
    [JsonPropertyName("label")]
    public required string Label { get; init; }

    /// <summary>
    /// How many pages the content this label tags spans at its start page.
    /// </summary>
    [JsonPropertyName("pageCount")]
    public required int PageCount { get; init; }

    /// <summary>
    /// The entry's explicit excluded flag, projected straight off the snapshot — present
    /// (<c>true</c>/<c>false</c>) only for items that carry one (today the BLR hand-draft
    /// styles: <c>BLRNumberingItemForSchedule</c>, <c>BLRNumberingItemForOtherPart</c>,
    /// <c>BLRNumberingItemForPartAPartB</c>); <c>null</c> for every other entry — the
    /// generational schemes (<c>BLRLetter</c>, <c>BLR123Constants</c>, <c>BLRROs</c>) carry no
    /// such flag and project <c>excluded</c> as absent.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("excluded")]
    public bool? Excluded { get; init; }
}
