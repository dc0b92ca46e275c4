using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Where the index pages start in the PDF.
/// </summary>
public sealed partial record TemplateSettingsIndex
{
    /// <summary>How to place the index and where it starts when it shares a page.</summary>
    [JsonPropertyName("placement")]
    public required string Placement { get; init; }

    /// <summary>
    /// The page the next section page begins on when <see cref="Placement"/> is
    /// <c>after-section</c>; absent for any other placement.
    /// </summary>
    [JsonPropertyName("startPage")]
    public int? StartPage { get; init; }
}
