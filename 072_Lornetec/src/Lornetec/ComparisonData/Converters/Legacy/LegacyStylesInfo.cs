/*
 * Style lists for both sides, plus the style changes whose indexes point into them; Convert
 * iterates StyleChanges.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.ComparisonData.Converters.Legacy
{
    public sealed class LegacyStylesInfo
    {
        /// <summary>
        /// Indexed by LegacyStyleChange.LeftStyle, and RightStyles likewise by RightStyle.
        /// </summary>
        [JsonPropertyName("leftStyles")]
        public List<LegacyStyleProperties>? LeftStyles { get; set; }

        [JsonPropertyName("rightStyles")]
        public List<LegacyStyleProperties>? RightStyles { get; set; }

        [JsonPropertyName("leftStyleMap")]
        public List<string>? LeftStyleMap { get; set; }

        [JsonPropertyName("rightStyleMap")]
        public List<string>? RightStyleMap { get; set; }

        [JsonPropertyName("styleChanges")]
        public List<LegacyStyleChange>? StyleChanges { get; set; }
    }
}
