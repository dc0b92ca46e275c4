using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

#pragma warning disable CL0002
/// <summary>
/// Records who one bundle went to. All three members are required, so reading fails if any is
/// absent from the JSON.
/// </summary>
public sealed record MatterRecordSentTo
{
    /// <summary>Display name of the recipient.</summary>
    [JsonPropertyName("name")]
    public required string Name { get; init; }


    /// <summary>Role on the audience at the time of issue.</summary>
    [JsonPropertyName("role")]
    public required RecipientRole Role { get; init; }


    /// <summary>Id of the audience the bundle was issued to.</summary>
    [JsonPropertyName("audienceId")]
    public required string AudienceId { get; init; }
}
#pragma warning restore
