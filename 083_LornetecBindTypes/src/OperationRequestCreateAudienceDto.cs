/*
 * Operation request pairing the base request type with a required create-audience payload keyed
 * "payload" in JSON.
 */
namespace Lornetec.Bind.Types
{
    using global::System.Text.Json.Serialization;
    using global::Lornetec.Bind;

    public sealed record OperationRequestCreateAudienceDto : OperationRequestDto
    {
        [JsonPropertyName("payload")]
        public required OperationPayloadsCreateAudience Payload { get; init; }
    }
}
