/*
 * Discard-revision operation request whose required "payload" is the EmptyDto type, like the
 * archive request.
 */
namespace Lornetec.Bind.Types
{
    using global::System.Text.Json.Serialization;
    using global::Lornetec.Bind;

    public sealed record OperationRequestDiscardRevisionDto : OperationRequestDto
    {
        [JsonPropertyName("payload")]
        public required EmptyDto Payload { get; init; }
    }
}
