/*
 * Describes the shape of legacy comparison JSON as it is read into objects. RawLegacyData carries
 * the version, the change list, the moves and the ignored regions for the left and right sides.
 * Only some collections are created by constructors: RawLegacyData.Changes starts empty, while
 * Moves, the region and outline lists, and Edits stay null unless the JSON supplies them.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.ComparisonData.Converters.Legacy;

public sealed class LegacyMove
{
    [JsonPropertyName("kind")]
    public string Kind { get; set; }

    /// <summary>
    /// moveId is read and written through JsScalarStringConverter instead of the default string
    /// handling.
    /// </summary>
    [JsonConverter(typeof(JsScalarStringConverter))]
    [JsonPropertyName("moveId")]
    public string MoveId { get; set; }

    [JsonPropertyName("leftText")]
    public string? LeftText { get; set; }

    [JsonPropertyName("rightText")]
    public string? RightText { get; set; }

    [JsonPropertyName("leftRegions")]
    public List<LegacyRegion> LeftRegions { get; set; }

    [JsonPropertyName("rightRegions")]
    public List<LegacyRegion> RightRegions { get; set; }

    /// <summary>
    /// Keyed by string, with each key holding a list of LegacyChange. The dictionary is null when
    /// the JSON has no "edits" key.
    /// </summary>
    [JsonPropertyName("edits")]
    public Dictionary<string, List<LegacyChange>> Edits { get; set; }

    public LegacyMove()
    {
        Kind = string.Empty;
        MoveId = string.Empty;
    }
}

public sealed class LegacyIgnoredRegion
{
    [JsonPropertyName("label")]
    public string? Label { get; set; }

    [JsonPropertyName("pageIndex")]
    public int PageIndex { get; set; }

    [JsonPropertyName("rectangles")]
    public List<Ideal.Rectangle> Rectangles { get; set; }

    [JsonPropertyName("regionOutlines")]
    public List<LegacyOutline> RegionOutlines { get; set; }

    /// <summary>
    /// Label starts as an empty string, but an explicit JSON null still sets it to null, since the
    /// property is nullable.
    /// </summary>
    public LegacyIgnoredRegion()
    {
        Label = string.Empty;
    }
}

public sealed class LegacyIgnoredRegions
{
    [JsonPropertyName("left")]
    public List<LegacyIgnoredRegion>? Left { get; set; }

    [JsonPropertyName("right")]
    public List<LegacyIgnoredRegion>? Right { get; set; }
}

public sealed class RawLegacyData
{
    /// <summary>
    /// Nullable, so a missing "version" key stays null instead of reading as 0.
    /// </summary>
    [JsonPropertyName("version")]
    public int? Version { get; set; }

    [JsonPropertyName("changes")]
    public List<LegacyChange> Changes { get; set; }

    [JsonPropertyName("moves")]
    public List<LegacyMove> Moves { get; set; }

    [JsonPropertyName("ignoredRegions")]
    public LegacyIgnoredRegions? IgnoredRegions { get; set; }

    public RawLegacyData()
    {
        Changes = new List<LegacyChange>();
    }
}
