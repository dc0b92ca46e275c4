namespace Lornetec.Bind.Types;

/// <summary>Permanently hide a matter, audience, bundle, library item, share, rule pack, source, embedding, entry, redaction set, term library, entry comment, or matter comment from the lists above.</summary>
public sealed record OperationArchive : Operation
{
    /// <summary>
    /// This carries no data, but "payload" must still appear or deserialization fails.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("payload")]
    public required EmptyDto Payload { get; init; }
}
