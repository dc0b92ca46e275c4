/*
 * Operation record carrying a required rectangle-redaction payload, serialized under "payload",
 * with record value equality over its members.
 */
namespace Lornetec.Bind.Types;

using System.Text.Json.Serialization;

public sealed record OperationRedactRects : Operation
{
    /// <summary>
    /// The content of this operation.
    /// </summary>
    [JsonPropertyName("payload")]
    public required OperationPayloadsRedactRects Payload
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
