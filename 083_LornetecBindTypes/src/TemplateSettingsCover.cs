using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// The cover page of the generated PDF.
/// </summary>
public sealed record TemplateSettingsCover
{
    /// <summary><c>centered</c>, <c>left</c> or <c>badge</c>.</summary>
    [JsonPropertyName("layout")]
    public required string Layout { get; init; }

    /// <summary>Whether the placeholder pages are preceded by the cover page.</summary>
    [JsonPropertyName("enabled")]
    public required bool Enabled { get; init; }

    /// <summary>Which workbook-level data fields are printed on the cover page, in order.</summary>
    [JsonPropertyName("fields")]
    public required IReadOnlyList<CoverFieldUse> Fields { get; init; }

    /// <summary>Whether the crest is shown on the cover page.</summary>
    [JsonPropertyName("crest")]
    public required bool Crest { get; init; }
}
