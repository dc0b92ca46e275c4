using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using Lornetec.Bind.Types;
using System.Text.Json;

namespace Lornetec.Bind.Types
{
  /// <summary>
  /// Bundle
  /// </summary>
  public sealed record Bundle
  {
    /// <summary>
    /// Id
    /// </summary>
    /// <value>Id</value>
    [JsonPropertyName("id")]
    public required string Id { get; init; }

    /// <summary>
    /// Name
    /// </summary>
    /// <value>Name</value>
    [JsonPropertyName("name")]
    public required string Name { get; init; }

    /// <summary>
    /// Gets or Sets State
    /// </summary>
    [JsonPropertyName("state")]
    public required BundleState State { get; init; }

    /// <summary>
    /// RulePackId
    /// </summary>
    /// <value>RulePackId</value>
    [JsonPropertyName("rulePackId")]
    public required string RulePackId { get; init; }

    /// <summary>
    /// Gets or Sets Details
    /// </summary>
    [JsonPropertyName("details")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public BundleDetails? Details { get; init; }

    /// <summary>
    /// Gets or Sets Overrides
    /// </summary>
    [JsonPropertyName("overrides")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public BundleOverrides? Overrides { get; init; }

    /// <summary>
    /// Gets or Sets Root
    /// </summary>
    [JsonPropertyName("root")]
    public required Section Root { get; init; }

    /// <summary>
    /// AudienceId
    /// </summary>
    /// <value>AudienceId</value>
    [JsonPropertyName("audienceId")]
    public required string AudienceId { get; init; }

    /// <summary>
    /// Gets or Sets Finals
    /// </summary>
    [JsonPropertyName("finals")]
    public required IReadOnlyList<Final> Finals { get; init; }

    /// <summary>
    /// Gets or Sets RevisionKind
    /// </summary>
    [JsonPropertyName("revisionKind")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public RevisionKind? RevisionKind { get; init; }
  }

}
