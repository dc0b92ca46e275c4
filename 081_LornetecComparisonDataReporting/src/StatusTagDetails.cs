/*
 * Immutable label and colour pair for a status tag, set once through the constructor and
 * serialized as label and color, with color omitted when null.
 */
using System.Text.Json.Serialization;

namespace Lornetec.ComparisonData.Reporting
{
    public sealed class StatusTagDetails
    {
        private readonly string _label;
        private readonly string _color;

        public StatusTagDetails(string label, string color)
        {
            _label = label;
            _color = color;
        }

        [JsonPropertyName("label")]
        public string Label => _label;

        [JsonPropertyName("color")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string Color => _color;
    }
}
