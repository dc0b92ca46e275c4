using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// How the generated PDF presents the template — the app-wide output settings.
/// </summary>
public sealed record TemplateSettings
{
    /// <summary>The index pages.</summary>
    [JsonPropertyName("index")]
    public required TemplateSettingsIndex Index { get; init; }

    /// <summary>The cover page.</summary>
    [JsonPropertyName("cover")]
    public required TemplateSettingsCover Cover { get; init; }

    /// <summary>
    /// The words printed on the PDF — the title, the field designations and the page labels.
    /// </summary>
    [JsonPropertyName("labels")]
    public required TemplateSettingsLabels Labels { get; init; }

    /// <summary>
    /// <see langword="false"/> to omit the per-field Word Find instructions that Word-for-web
    /// and macOS Word do not support.
    /// </summary>
    [JsonPropertyName("placeholderPointer")]
    public required bool PlaceholderPointer { get; init; }

    /// <summary>The font used to set the template text in the PDF.</summary>
    [JsonPropertyName("font")]
    public required PdfFont Font { get; init; }

    /// <summary>The size, in points, of the index and placeholder headings (4–18 pt).</summary>
    [JsonPropertyName("headingSizePt")]
    public required double HeadingSizePt { get; init; }

    /// <summary>The size, in points, of the supporting text (4–18 pt).</summary>
    [JsonPropertyName("bodySizePt")]
    public required double BodySizePt { get; init; }

    /// <summary>
    /// The selected project's template — carried by the settings PDF preview alone and
    /// absent everywhere else. The preview builds the whole document from this settings
    /// object, so it rides along in the request and the response; neither side reads a
    /// document the other persisted. Validated and downloaded as usual once present.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("document")]
    public TemplateSettingsDocument? Document { get; init; }
}
