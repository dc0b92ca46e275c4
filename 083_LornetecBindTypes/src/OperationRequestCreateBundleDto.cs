/*
 * Bundle-creation request whose required "payload" is a NewBundleDto rather than an
 * operation-specific payload type.
 */
namespace Lornetec.Bind.Types
{
    using global::System.Text.Json.Serialization;
    using global::Lornetec.Bind;

    public sealed record OperationRequestCreateBundleDto : OperationRequestDto
    {
        [JsonPropertyName("payload")]
        public required NewBundleDto Payload { get; init; }
    }
}
