namespace Lornetec.Bind.Types;

/// <summary>Add a source to a Bundle.</summary>
public sealed record OperationAddSource : Operation
{
    /// <summary>
    /// The JSON key stays "payload" even if this C# property is renamed.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("payload")]
    public required NewSourceDto Payload { get; init; }
}
