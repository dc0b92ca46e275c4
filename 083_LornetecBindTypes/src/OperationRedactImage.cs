/*
 * Operation record carrying a required image-redaction payload, serialized under "payload", with
 * record value equality over its members.
 */
namespace Lornetec.Bind.Types;

using System.Text.Json.Serialization;

public sealed record OperationRedactImage : Operation
{
    /// <summary>
    /// The content of this operation.
    /// </summary>
    [JsonPropertyName("payload")]
    public required OperationPayloadsRedactImage Payload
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
