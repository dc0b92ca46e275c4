namespace Lornetec.Bind.Types;

using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Text.Json.Serialization;

/// <summary>
/// Body of the <c>template.document.normal</c> leaf — template-wide normal paragraph
/// typography. Both fields are required when the block is emitted.
/// </summary>
public sealed record TemplateSettingsDocumentNormal
{
    /// <summary>
    /// Font size, in points.
    /// </summary>
    [JsonPropertyName("sizePt")]
    public required double SizePt { get; init; }

    /// <summary>
    /// Widths list.
    /// </summary>
    [JsonPropertyName("widths")]
    public required IReadOnlyList<int> Widths { get; init; }
}
