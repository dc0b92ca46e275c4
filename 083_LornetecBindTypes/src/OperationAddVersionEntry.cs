namespace Lornetec.Bind.Types;

/// <summary>Add an entry to a new version.</summary>
public sealed record OperationAddVersionEntry : Operation
{
    /// <summary>
    /// Because it is required, JSON without "payload" fails to deserialize rather than leaving this
    /// null.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("payload")]
    public required OperationPayloadsAddVersionEntry Payload { get; init; }
}
