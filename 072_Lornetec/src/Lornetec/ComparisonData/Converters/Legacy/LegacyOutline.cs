/*
 * JSON outline of a region as a list of point arrays, empty by default.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.ComparisonData.Converters.Legacy
{
    public sealed class LegacyOutline
    {
        [JsonPropertyName("points")]
        public List<double[]>? Points { get; set; } = new List<double[]>();
    }
}
