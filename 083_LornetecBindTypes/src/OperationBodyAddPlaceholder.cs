namespace Lornetec.Bind.Types;

/// <summary>Create an empty placeholder entry in a bundle.</summary>
public sealed record OperationBodyAddPlaceholder : OperationBody
{
    /// <summary>
    /// Only "kind": "addPlaceholder" selects this type, and the "payload" key is required.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("payload")]
    public required OperationPayloadsAddPlaceholder Payload { get; init; }
}
