using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>Delete a pack by id; refused while Revit holds it active.</summary>
public sealed record RulePacksDeleteRequest
{
    /// <summary>Pack id to delete.</summary>
    [JsonPropertyName("rulePackId")]
    public required string RulePackId { get; init; }
}
