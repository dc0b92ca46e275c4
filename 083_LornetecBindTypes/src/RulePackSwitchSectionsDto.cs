using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>Three lists describing per-section reconciliation outcome.</summary>
public sealed record RulePackSwitchSectionsDto
{
    /// <summary>Sections present in both packs (matched by CSI key).</summary>
    [JsonPropertyName("matched")]
    public required IReadOnlyList<SectionFilesDto> Matched { get; init; }

    /// <summary>Sections only present in the outgoing pack (removed Revit-side).</summary>
    [JsonPropertyName("unmatched")]
    public required IReadOnlyList<SectionFilesDto> Unmatched { get; init; }

    /// <summary>Section keys present only in the incoming pack (added).</summary>
    [JsonPropertyName("added")]
    public required IReadOnlyList<string> Added { get; init; }
}
