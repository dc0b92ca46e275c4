namespace Lornetec.Bind.Types;

using System.Text.Json.Serialization;

/// <summary>Request body for accepting Lornetec's terms.</summary>
public sealed record TermsAcceptRequest
{
    /// <summary>The terms version being accepted (from the <c>termsMissingforVersion</c> error).</summary>
    [JsonPropertyName("version")]
    public required string Version { get; init; }
}
