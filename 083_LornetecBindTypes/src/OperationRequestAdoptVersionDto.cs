/*
 * Operation request whose adopt-version payload is required and read from and written to the JSON
 * key "payload".
 */
namespace Lornetec.Bind.Types
{
    using global::System.Text.Json.Serialization;
    using global::Lornetec.Bind;

    public sealed record OperationRequestAdoptVersionDto : OperationRequestDto
    {
        [JsonPropertyName("payload")]
        public required OperationPayloadsAdoptVersion Payload { get; init; }
    }
}
