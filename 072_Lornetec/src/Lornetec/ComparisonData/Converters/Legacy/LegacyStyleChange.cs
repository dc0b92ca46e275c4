/*
 * One style difference: a character range, plus a region and a style index for each side.
 */
using System.Text.Json.Serialization;

namespace Lornetec.ComparisonData.Converters.Legacy
{
    public sealed class LegacyStyleChange
    {
        [JsonPropertyName("kind")]
        public string Kind { get; set; } = string.Empty;

        /// <summary>
        /// Slice clamps both ends to the text; a start past the end gives an empty slice.
        /// </summary>
        [JsonPropertyName("txtFrom")]
        public int TxtFrom { get; set; }

        [JsonPropertyName("txtTo")]
        public int TxtTo { get; set; }

        [JsonPropertyName("leftRegion")]
        public LegacyRegion? LeftRegion { get; set; }

        [JsonPropertyName("rightRegion")]
        public LegacyRegion? RightRegion { get; set; }

        /// <summary>
        /// Indexes into LeftStyles, or RightStyles for RightStyle; out of range means no style for
        /// that side.
        /// </summary>
        [JsonPropertyName("leftStyle")]
        public int LeftStyle { get; set; }

        [JsonPropertyName("rightStyle")]
        public int RightStyle { get; set; }
    }
}
