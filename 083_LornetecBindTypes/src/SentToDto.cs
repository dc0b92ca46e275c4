using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// One person the document was sent to, with their role and the audience the
/// round reaches them by.
/// </summary>
public sealed record SentToDto
{
    /// <summary>
    /// The person's display name.
    /// </summary>
    [JsonPropertyName("name")]
    required public string Name { get; init; }

    /// <summary>
    /// The person's recipient role.
    /// </summary>
    [JsonPropertyName("role")]
    required public RecipientRole Role { get; init; }

    /// <summary>
    /// Id of an audience the person belongs to.
    /// </summary>
    [JsonPropertyName("audienceId")]
    required public string AudienceId { get; init; }

    /// <summary>
    /// Name of that audience, for the caption.
    /// </summary>
    [JsonPropertyName("audience")]
    required public string Audience { get; init; }
}
