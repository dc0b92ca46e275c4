/*
 * Immutable record that maps an overall verification result to JSON, with required status, mark
 * count, by-eye checks and failures, plus optional per-document results and warnings.
 */
#nullable enable

namespace Lornetec.Bind.Types;

using System.Collections.Generic;
using System.Text.Json.Serialization;

public sealed record VerificationDto
{
    [JsonPropertyName("status")]
    public required VerificationStatus Status { get; init; }

    [JsonPropertyName("marksRemoved")]
    public required int MarksRemoved { get; init; }

    [JsonPropertyName("checkByEye")]
    public required IReadOnlyList<VerificationCheckByEyeDto> CheckByEye { get; init; }

    [JsonPropertyName("failures")]
    public required IReadOnlyList<VerificationFailureDto> Failures { get; init; }

    /// <summary>
    /// When null, the property is left out of the JSON instead of being written as null; an empty
    /// list is still written.
    /// </summary>
    [JsonPropertyName("documents")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<VerificationDocumentDto>? Documents { get; init; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("warnings")]
    public IReadOnlyList<VerificationWarningDto>? Warnings { get; init; }
}
