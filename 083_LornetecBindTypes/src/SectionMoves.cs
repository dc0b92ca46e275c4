using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Suggestions for filing unsectioned exhibits into sections, derived from the
/// document's own section-boundary phrases. Sections lists the suggested
/// sections; unsectioned lists the exhibits no boundary claims.
/// </summary>
public sealed record SectionMoves
{
    /// <summary>
    /// Suggested sections, each with its id and title.
    /// </summary>
    [JsonPropertyName("sections")]
    required public IReadOnlyList<SectionMovesSection> Sections { get; init; }

    /// <summary>
    /// Exhibit ids no section claims, for the reviewer to sort by hand.
    /// </summary>
    [JsonPropertyName("unsectioned")]
    required public IReadOnlyList<string> Unsectioned { get; init; }
}
