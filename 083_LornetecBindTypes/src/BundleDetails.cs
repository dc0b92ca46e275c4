using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using Lornetec.Bind.Types;
using System.Text.Json;

namespace Lornetec.Bind.Types
{
  /// <summary>
  /// BundleDetails
  /// </summary>
  public sealed record BundleDetails
  {
    /// <summary>
    /// Gets or Sets Hearing
    /// </summary>
    [JsonPropertyName("hearing")]
    public required BundleDetailsHearing Hearing { get; init; }

    /// <summary>
    /// BundleTitle
    /// </summary>
    /// <value>BundleTitle</value>
    [JsonPropertyName("bundleTitle")]
    public required string BundleTitle { get; init; }

    /// <summary>
    /// PreparedBy
    /// </summary>
    /// <value>PreparedBy</value>
    [JsonPropertyName("preparedBy")]
    public required string PreparedBy { get; init; }

    /// <summary>
    /// Gets or Sets Series
    /// </summary>
    [JsonPropertyName("series")]
    public required IReadOnlyList<SeriesStart> Series { get; init; }

    /// <summary>
    /// Gets or Sets Fields
    /// </summary>
    [JsonPropertyName("fields")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyDictionary<string, string>? Fields { get; init; }
  }

}
