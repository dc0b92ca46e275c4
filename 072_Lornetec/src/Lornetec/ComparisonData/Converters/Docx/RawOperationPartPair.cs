/*
 * Couples an operation with a part; an omitted operation leaves an empty RawOperation, but an
 * omitted part stays null.
 */
namespace Lornetec.ComparisonData.Converters.Docx
{
    using System.Text.Json.Serialization;
    public sealed class RawOperationPartPair
    {
        [JsonPropertyName("operation")]
        public RawOperation Operation { get; set; } = new RawOperation();

        [JsonPropertyName("part")]
        public RawPart Part { get; set; }
    }
}
