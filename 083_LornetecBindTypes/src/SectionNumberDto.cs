using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// One section's number string after preview, keyed by section id.
/// </summary>
public sealed record SectionNumberDto
{
    /// <summary>
    /// Id of the section the number belongs to.
    /// </summary>
    [JsonPropertyName("sectionId")]
    required public string SectionId { get; init; }

    /// <summary>
    /// The section's rendered number string.
    /// </summary>
    [JsonPropertyName("number")]
    required public string Number { get; init; }
}
