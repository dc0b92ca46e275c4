namespace Lornetec.Bind.Types;

/// <summary>Add a section to a bundle.</summary>
public sealed record OperationBodyAddSection : OperationBody
{
    /// <summary>
    /// This type is chosen when "kind" is "addSection", and editing "payload" changes the wire
    /// format.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("payload")]
    public required OperationPayloadsAddSection Payload { get; init; }
}
