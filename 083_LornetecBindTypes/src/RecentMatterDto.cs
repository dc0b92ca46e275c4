#nullable enable

using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>One matter in the host's recent-matters list.</summary>
public sealed record RecentMatterDto
{
  /// <summary>Display name.</summary>
  [JsonPropertyName("name")]
  public required string Name { get; init; }

  /// <summary>Cross-system reference (DMS reference, practice-management code, custom).</summary>
  [JsonPropertyName("reference")]
  public required string Reference { get; init; }

  /// <summary>Where to look up the matter's current state.</summary>
  [JsonPropertyName("location")]
  public required MatterLocationDto Location { get; init; }

  /// <summary>ISO 8601 timestamp for the most recent open.</summary>
  [JsonPropertyName("lastOpenedAt")]
  public required string LastOpenedAt { get; init; }

  /// <summary>Whether the matter is pinned in the UI.</summary>
  [JsonPropertyName("pinned")]
  public required bool Pinned { get; init; }

  /// <summary>Most recent <c>close</c> transition; omitted when the matter has never been closed.</summary>
  [JsonPropertyName("lastClosed")]
  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
  public MatterSummaryDto? LastClosed { get; init; }
}
