/*
 * Viewer settings on a legacy change, holding its repeating characters.
 */
using System.Text.Json.Serialization;

namespace Lornetec.ComparisonData.Converters.Legacy
{
    public sealed class LegacyViewerProperties
    {
        [JsonPropertyName("repeatingChars")]
        public string? RepeatingChars { get; set; }
    }
}
