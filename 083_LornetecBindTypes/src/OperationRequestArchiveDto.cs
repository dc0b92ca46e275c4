/*
 * Archive operation request whose required "payload" uses the EmptyDto type rather than
 * operation-specific data.
 */
namespace Lornetec.Bind.Types
{
    using global::System.Text.Json.Serialization;
    using global::Lornetec.Bind;

    public sealed record OperationRequestArchiveDto : OperationRequestDto
    {
        [JsonPropertyName("payload")]
        public required EmptyDto Payload { get; init; }
    }
}
