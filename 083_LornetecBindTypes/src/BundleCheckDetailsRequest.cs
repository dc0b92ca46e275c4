using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using System.ComponentModel.DataAnnotations;
using Lornetec.Bind.Types;
using System.Text.Json;

namespace Lornetec.Bind.Types
{
  /// <summary>
  /// BundleCheckDetailsRequest
  /// </summary>
  public sealed record BundleCheckDetailsRequest
  {
    /// <summary>
    /// BundleId
    /// </summary>
    /// <value>BundleId</value>
    [JsonPropertyName("bundleId")]
    public required string BundleId { get; init; }

    /// <summary>
    /// Gets or Sets Details
    /// </summary>
    [JsonPropertyName("details")]
    public required BundleDetails Details { get; init; }
  }

}
