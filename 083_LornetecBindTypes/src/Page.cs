using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>Request body for CMD-003.</summary>
public sealed record PageTextRequest
{
    /// <summary>The document (sandbox PDF) to read.</summary>
    [JsonPropertyName("documentId")]
    public required string DocumentId { get; init; }

    /// <summary>The source version the caller is working from.</summary>
    [JsonPropertyName("sourceVersion")]
    public required int SourceVersion { get; init; }

    /// <summary>The 1-based page number. Must lie in 1..page-count.</summary>
    [JsonPropertyName("page")]
    public required int Page { get; init; }
}

/// <summary>A page's size in PDF points.</summary>
public sealed record PageTextSizeDto
{
    /// <summary>Width, in points.</summary>
    [JsonPropertyName("w")]
    public required double W { get; init; }

    /// <summary>Height, in points.</summary>
    [JsonPropertyName("h")]
    public required double H { get; init; }
}

/// <summary>One page's text.</summary>
public sealed record PageTextDto
{
    /// <summary>The document (sandbox PDF).</summary>
    [JsonPropertyName("documentId")]
    public required string DocumentId { get; init; }

    /// <summary>The source version the text was captured against.</summary>
    [JsonPropertyName("sourceVersion")]
    public required int SourceVersion { get; init; }

    /// <summary>The 1-based page number.</summary>
    [JsonPropertyName("page")]
    public required int Page { get; init; }

    /// <summary>The page's size in PDF points.</summary>
    [JsonPropertyName("size")]
    public required PageTextSizeDto Size { get; init; }

    /// <summary>Clockwise rotation: 0, 90, 180, or 270.</summary>
    [JsonPropertyName("rotation")]
    public required int Rotation { get; init; }

    /// <summary>The page's text.</summary>
    [JsonPropertyName("text")]
    public required PageTextText Text { get; init; }

    /// <summary>The typographic class, or null.</summary>
    [JsonPropertyName("class")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public PageTextClass? Class { get; init; }

    /// <summary>Optional class confidence.</summary>
    [JsonPropertyName("confidence")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public double? Confidence { get; init; }

    /// <summary>The page's words.</summary>
    [JsonPropertyName("words")]
    public required IReadOnlyList<PageTextWordDto> Words { get; init; }
}

/// <summary>Request body for CMD-004.</summary>
public sealed record PageMarksRequest
{
    /// <summary>The document (sandbox PDF) the marks are measured on.</summary>
    [JsonPropertyName("documentId")]
    public required string DocumentId { get; init; }

    /// <summary>The source version of the document.</summary>
    [JsonPropertyName("sourceVersion")]
    public required int SourceVersion { get; init; }

    /// <summary>The 1-based page number. Must lie in 1..page-count.</summary>
    [JsonPropertyName("page")]
    public required int Page { get; init; }

    /// <summary>Optional bundle the request refers to.</summary>
    [JsonPropertyName("bundleId")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? BundleId { get; init; }

    /// <summary>Optional audit point the request is pinned to.</summary>
    [JsonPropertyName("asOf")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public AuditTargetDto? AsOf { get; init; }
}

/// <summary>One page that could not be produced.</summary>
public sealed record PageRefusalDto
{
    /// <summary>The 1-based page number.</summary>
    [JsonPropertyName("page")]
    public required int Page { get; init; }

    /// <summary>A short diagnostic.</summary>
    [JsonPropertyName("reason")]
    public required string Reason { get; init; }
}
