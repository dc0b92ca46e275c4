/*
 * Operation request carrying a required add-version-entry payload under the JSON key "payload".
 */
namespace Lornetec.Bind.Types
{
    using global::System.Text.Json.Serialization;
    using global::Lornetec.Bind;

    public sealed record OperationRequestAddVersionEntryDto : OperationRequestDto
    {
        /// <summary>
        /// Because it is required, initialisers must set it, and System.Text.Json rejects JSON
        /// without it.
        /// </summary>
        [JsonPropertyName("payload")]
        public required OperationPayloadsAddVersionEntry Payload { get; init; }
    }
}
