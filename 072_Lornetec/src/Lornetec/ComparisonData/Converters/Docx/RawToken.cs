/*
 * Wraps an inner token with its regions; an omitted token leaves an empty RawInnerToken, while
 * omitted regions stay null.
 */
namespace Lornetec.ComparisonData.Converters.Docx
{
    using System.Collections.Generic;
    using System.Text.Json.Serialization;
    public sealed class RawToken
    {
        [JsonPropertyName("token")]
        public RawInnerToken Token { get; set; } = new RawInnerToken();

        [JsonPropertyName("regions")]
        public List<RawRegion> Regions { get; set; }
    }
}
