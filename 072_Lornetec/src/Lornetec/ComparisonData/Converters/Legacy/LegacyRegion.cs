/*
 * Legacy location on a page, read from JSON; during style conversion RegionConverter.ToRegion
 * turns it into a Region.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Lornetec.ComparisonData.Converters.Ideal;

namespace Lornetec.ComparisonData.Converters.Legacy
{
    public sealed class LegacyRegion
    {
        [JsonPropertyName("pageIndex")]
        public int PageIndex { get; set; }

        [JsonPropertyName("rectangles")]
        public List<Rectangle>? Rectangles { get; set; }

        [JsonPropertyName("regionOutlines")]
        public List<LegacyOutline>? RegionOutlines { get; set; }

        /// <summary>
        /// Nullable, so JSON without this field leaves it null.
        /// </summary>
        [JsonPropertyName("paragraphIndex")]
        public int? ParagraphIndex { get; set; }
    }
}
