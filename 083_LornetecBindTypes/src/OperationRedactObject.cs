/*
 * Operation record carrying a required object-redaction payload, serialized under "payload", with
 * record value equality over its members.
 */
namespace Lornetec.Bind.Types;

using System.Text.Json.Serialization;

public sealed record OperationRedactObject : Operation
{
    /// <summary>
    /// The content of this operation.
    /// </summary>
    [JsonPropertyName("payload")]
    public required OperationPayloadsRedactObject Payload
    {
        get
        {
            return field;
        }
        init
        {
            field = value;
        }
    }
}
