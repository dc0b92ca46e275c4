/*
 * Page region bound to JSON names; an omitted PageIndex reads as 0, and RegionMapper reads each
 * point as [horizontal, vertical].
 */
namespace Lornetec.ComparisonData.Converters.Docx
{
    using System.Collections.Generic;
    using System.Text.Json.Serialization;
    public sealed class RawRegion
    {
        [JsonPropertyName("pageIndex")]
        public int PageIndex { get; set; }

        [JsonPropertyName("rectangles")]
        public List<List<double[]>> Rectangles { get; set; }

        [JsonPropertyName("outlines")]
        public List<List<double[]>> Outlines { get; set; }
    }
}
