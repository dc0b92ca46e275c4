/*
 * Wraps the list of issues that a validation run produced.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record ValidationReportDto
{
    [JsonPropertyName("issues")]
    public required IReadOnlyList<ValidationIssueDto> Issues { get; init; }
}
