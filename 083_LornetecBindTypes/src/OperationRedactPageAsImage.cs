/*
 * Operation record whose required "payload" is an EmptyDto, so the operation kind alone carries
 * the request's meaning.
 */
namespace Lornetec.Bind.Types;

using System.Text.Json.Serialization;

public sealed record OperationRedactPageAsImage : Operation
{
    /// <summary>
    /// The content of this operation.
    /// </summary>
    [JsonPropertyName("payload")]
    public required EmptyDto Payload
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
