/*
 * Operation request carrying a required customise-rule-pack payload, serialised under the JSON
 * property name "payload".
 */
namespace Lornetec.Bind.Types
{
    using global::System.Text.Json.Serialization;
    using global::Lornetec.Bind;

    public sealed record OperationRequestCustomiseRulePackDto : OperationRequestDto
    {
        [JsonPropertyName("payload")]
        public required OperationPayloadsCustomiseRulePack Payload { get; init; }
    }
}
