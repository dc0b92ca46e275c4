using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// One suggested section.
/// </summary>
public sealed record SectionMovesSection
{
    /// <summary>
    /// Section id to file the exhibits under.
    /// </summary>
    [JsonPropertyName("id")]
    required public string Id { get; init; }

    /// <summary>
    /// The boundary label that titled the section.
    /// </summary>
    [JsonPropertyName("title")]
    required public string Title { get; init; }
}
