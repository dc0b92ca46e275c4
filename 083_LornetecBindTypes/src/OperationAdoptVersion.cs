namespace Lornetec.Bind.Types;

/// <summary>Adopt a different version for an entry.</summary>
public sealed record OperationAdoptVersion : Operation
{
    /// <summary>
    /// The attribute sets the wire name, so the C# property name can change freely.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("payload")]
    public required OperationPayloadsAdoptVersion Payload { get; init; }
}
