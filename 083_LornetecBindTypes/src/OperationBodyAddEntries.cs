namespace Lornetec.Bind.Types;

/// <summary>Link entries as children of an existing node.</summary>
public sealed record OperationBodyAddEntries : OperationBody
{
    /// <summary>
    /// This type is chosen when "kind" is "addEntries", and its payload sits beside that
    /// discriminator.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("payload")]
    public required OperationPayloadsAddEntries Payload { get; init; }
}
