using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using System.ComponentModel.DataAnnotations;
using Lornetec.Bind.Types;
using System.Text.Json;

namespace Lornetec.Bind.Types
{
  /// <summary>
  /// BundleCompareRequest
  /// </summary>
  public sealed record BundleCompareRequest
  {
    /// <summary>
    /// BundleId
    /// </summary>
    /// <value>BundleId</value>
    [JsonPropertyName("bundleId")]
    public required string BundleId { get; init; }

    /// <summary>
    /// FromFinal
    /// </summary>
    /// <value>FromFinal</value>
    [JsonPropertyName("fromFinal")]
    public required int FromFinal { get; init; }
  }

}
