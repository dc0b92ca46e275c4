using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Row projection of a numbering-scheme entry on a rendered document — what the five
/// <c>numbering</c> selectors find, what <c>numbering get</c> returns, and the row shape that
/// <c>numbering ls</c> maps onto its grid columns.
/// </summary>
public sealed record NumberingRowDto
{
    /// <summary>
    /// Stable identity of the numbering entry within its one-document snapshot only (e.g. the
    /// BLR numbering item's <c>uniqueId</c> GUID). Never comparable across documents, versions
    /// or independent renders — cross-document duplicate detection must use
    /// <c>(Label, PageCount)</c>, which is the rule of the design.
    /// </summary>
    [JsonPropertyName("entryId")]
    public required string EntryId { get; init; }

    /// <summary>
    /// The numbering scheme the entry belongs to (e.g. <c>"Body Level Roman Numerals"</c>) —
    /// deliberately vendor-specific, consistent with the BLR-specific envelope schema and the
    /// CLI. Intentionally the snake_case REST wire value of
    /// <c>ShapeCategory.BlrNumberingItem</c> with <c>blr_</c>→<c>body_level_</c>; no automated
    /// guard mirrors that switch, so a category rename must update this comment by hand
    /// rather than break a build.
    /// </summary>
    [JsonPropertyName("title")]
    public required string Title { get; init; }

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
    /// INCLUDED / EXCLUDED / UNKNOWN.
    /// </summary>
    [JsonPropertyName("status")]
    public required NumberingRowStatus Status { get; init; }

    /// <summary>
    /// The neighbouring label going backwards (the <c>previous</c> locator below resolves it).
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("previous")]
    public string? Previous { get; init; }

    /// <summary>
    /// The against-previous indicator's <c>display_string</c> — what <c>--against-previous</c>
    /// matches. May be empty or absent on renders that predate the indicator feature.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("againstPrevious")]
    public string? AgainstPrevious { get; init; }

    /// <summary>
    /// The contributing identifiers — empty for reset or prefix only rows, which is why
    /// <c>--identifier</c> must never match instead of an absent label.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("identifiers")]
    public IReadOnlyList<NumberingRowIdentifierDto>? Identifiers { get; init; }

    /// <summary>
    /// The row's own epic-0015 locator (<c>"@numbering[3]"</c> from <c>numbering ls</c>), present
    /// only when the row is addressable in its resolution scope; the PageCount /
    /// DisplayedPageNumber usage example renders this field as <c>anchor</c>.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("pointer")]
    public string? Pointer { get; init; }
}
