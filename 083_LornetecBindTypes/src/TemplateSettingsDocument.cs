namespace Lornetec.Bind.Types;

using System.Text.Json.Serialization;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Aggregate view of <c>template.document.json</c> — document-level normal-text defaults
/// plus field pool.
/// </summary>
public sealed record TemplateSettingsDocument
{
    /// <summary>
    /// SHA-256 of the DOCX this was extracted from.
    /// </summary>
    [JsonPropertyName("sha256")]
    public required string Sha256 { get; init; }

    /// <summary>
    /// Original filename of the DOCX this was extracted from.
    /// </summary>
    [JsonPropertyName("fileName")]
    public required string FileName { get; init; }

    /// <summary>
    /// Template-default normal paragraph typography. <see langword="null"/> when
    /// absent; omitted from the output in that case.
    /// </summary>
    [JsonPropertyName("normal")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public TemplateSettingsDocumentNormal? Normal { get; init; }

    /// <summary>
    /// Document-wide field pool. <see langword="null"/> when the template declares no
    /// fields; omitted from the output in that case.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("fields")]
    public IReadOnlyList<CoverFieldUse>? Fields { get; init; }

    /// <summary>
    /// Cover-page count, or <see langword="null"/> when absent; omitted from the
    /// output in that case.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("coverPages")]
    public int? CoverPages { get; init; }
}
