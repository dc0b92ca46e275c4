#nullable enable

using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>Reason catalogue entry. Codes travel through <c>reasonCode</c> on every modifier rule.</summary>
public sealed record ReasonCodeDto
{
  /// <summary>Stable code (<c>state.reason_not_applicable</c>, <c>warning.other</c>, etc.).</summary>
  [JsonPropertyName("id")]
  public required string Id { get; init; }

  /// <summary>Display name.</summary>
  [JsonPropertyName("name")]
  public required string Name { get; init; }
}
