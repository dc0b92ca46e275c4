namespace Lornetec.Bind.Types;

using System.Collections.Generic;
using System.Text.Json.Serialization;

public sealed record StartRevisionPreviewDto // VERY IMPORTANT: serialization system will fail if this is anything other than a class type.
{
    /// <summary>
    /// Must be present when reading, though an empty list satisfies that.
    /// </summary>
    [JsonPropertyName("kinds")]
    public required IReadOnlyList<StartRevisionPreviewKindDto> Kinds { get; init; }
}
