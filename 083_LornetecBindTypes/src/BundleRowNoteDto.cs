/*
 * Holds a note's text and whether to print it on the index, as JSON.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record class BundleRowNoteDto
{
    [JsonPropertyName("text")]
    public required string Text { get; init; }

    [JsonPropertyName("printOnIndex")]
    public required bool PrintOnIndex { get; init; }
}
