/*
 * Case metadata record whose four members must all be set when it is created, each serialized
 * under the camelCase JSON name given in its attribute.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// High-level case metadata used to orient a draft.
/// </summary>
public sealed record CaseDetails
{
    [JsonPropertyName("caseTitle")]
    public required string CaseTitle { get; init; }

    [JsonPropertyName("claimNumber")]
    public required string ClaimNumber { get; init; }

    [JsonPropertyName("court")]
    public required string Court { get; init; }

    /// <summary>
    /// Each party can also carry ownSide and audienceId, and both are left out of the JSON when
    /// null.
    /// </summary>
    [JsonPropertyName("parties")]
    public required IReadOnlyList<CaseParty> Parties { get; init; }
}
