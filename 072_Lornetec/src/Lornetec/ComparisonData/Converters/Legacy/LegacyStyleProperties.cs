/*
 * Style values for one side, each read through JsScalarStringConverter; the converter compares
 * them kind by kind.
 */
using System.Text.Json.Serialization;

namespace Lornetec.ComparisonData.Converters.Legacy
{
    public sealed class LegacyStyleProperties
    {
        [JsonPropertyName("color")]
        [JsonConverter(typeof(JsScalarStringConverter))]
        public string? Color { get; set; }

        [JsonPropertyName("font")]
        [JsonConverter(typeof(JsScalarStringConverter))]
        public string? Font { get; set; }

        [JsonPropertyName("emphasis")]
        [JsonConverter(typeof(JsScalarStringConverter))]
        public string? Emphasis { get; set; }

        /// <summary>
        /// Parsed as a double in the invariant culture when a size delta is built.
        /// </summary>
        [JsonPropertyName("size")]
        [JsonConverter(typeof(JsScalarStringConverter))]
        public string? Size { get; set; }
    }
}
