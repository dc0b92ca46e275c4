namespace Lornetec.Bind.Types;

using System.Text.Json.Serialization;

/// <summary>The current Lornetec terms and whether they have been accepted.</summary>
public sealed record TermsDto
{
    /// <summary>The terms version (ISO date).</summary>
    [JsonPropertyName("version")]
    public required string Version { get; init; }
    /// <summary>The terms text.</summary>
    [JsonPropertyName("text")]
    public required string Text { get; init; }
    /// <summary>Whether the terms have been accepted.</summary>
    [JsonPropertyName("accepted")]
    public required bool Accepted { get; init; }
}
