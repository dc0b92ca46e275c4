using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Per-field view of <see cref="CaseDetails.Parties"/>: parties come from one provenance bucket
/// (<see cref="DetailsSource.Provided"/> or <see cref="DetailsSource.Unknown"/>). We do not
/// partition the list member-by-member: either every listed party was supplied on the wire, or
/// <see cref="Source"/> is <see cref="DetailsSource.Unknown"/> and <see cref="Value"/> is empty.
/// </summary>
public sealed record CasePartiesFieldDto
{
    /// <summary>
    /// Empty when <see cref="Source"/> is unknown; otherwise the party list in the same order we
    /// had for them.
    /// </summary>
    [JsonPropertyName("value")]
    public required IReadOnlyList<CaseParty> Value { get; init; }

    /// <summary>
    /// The converter on DetailsSource writes this as "provided" or "unknown". By default that
    /// converter also reads integers, so reordering the enum members changes what 0 and 1 mean.
    /// </summary>
    [JsonPropertyName("source")]
    public required DetailsSource Source { get; init; }
}
