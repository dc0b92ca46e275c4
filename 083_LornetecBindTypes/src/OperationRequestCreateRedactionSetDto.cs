/*
 * Operation request carrying a required create-redaction-set payload, serialised under the JSON
 * property name "payload".
 */
namespace Lornetec.Bind.Types
{
    using global::System.Text.Json.Serialization;
    using global::Lornetec.Bind;

    public sealed record OperationRequestCreateRedactionSetDto : OperationRequestDto
    {
        [JsonPropertyName("payload")]
        public required OperationPayloadsCreateRedactionSet Payload { get; init; }
    }
}
