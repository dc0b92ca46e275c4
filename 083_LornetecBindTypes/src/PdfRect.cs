/*
 * Holds four required doubles under the JSON keys x, y, w and h, so none of them may be missing on
 * deserialization.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record PdfRect
{
    [JsonPropertyName("x")]
    public required double X { get; init; }

    [JsonPropertyName("y")]
    public required double Y { get; init; }

    [JsonPropertyName("w")]
    public required double W { get; init; }

    [JsonPropertyName("h")]
    public required double H { get; init; }
}
