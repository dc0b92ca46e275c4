/*
 * Operation body record that carries its add-terms data in one required payload.
 */
namespace Lornetec.Bind.Types;

/// <summary>Add terms to a matter.</summary>
public sealed record OperationBodyAddMatterTerms : OperationBody
{
    /// <summary>
    /// Sets the JSON key to "payload", whatever the C# property is named.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("payload")]
    public required OperationPayloadsAddMatterTerms Payload { get; init; }
}
