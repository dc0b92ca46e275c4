/*
 * Request records that each extend OperationRequestDto with one typed payload for a single
 * operation. Every record is sealed and maps its payload to the same JSON key, so all of them
 * share one payload field name on the wire.
 */
namespace Lornetec.Bind.Types;

using System.Text.Json.Serialization;

public sealed record OperationRequestSetMatterDetailsDto : OperationRequestDto
{
    /// <summary>
    /// The required modifier means callers must set Payload in an object initializer.
    /// System.Text.Json rejects input that lacks "payload" when deserializing into this type.
    /// </summary>
    [JsonPropertyName("payload")]
    public required OperationPayloadsSetMatterDetails Payload { get; init; }
}

public sealed record OperationRequestSetPageSelectionDto : OperationRequestDto
{
    [JsonPropertyName("payload")]
    public required OperationPayloadsSetPageSelection Payload { get; init; }
}

public sealed record OperationRequestSetReasonDto : OperationRequestDto
{
    [JsonPropertyName("payload")]
    public required OperationPayloadsSetReason Payload { get; init; }
}

public sealed record OperationRequestSetRedactionSetDto : OperationRequestDto
{
    [JsonPropertyName("payload")]
    public required OperationPayloadsSetRedactionSet Payload { get; init; }
}

public sealed record OperationRequestSetRulePackDto : OperationRequestDto
{
    [JsonPropertyName("payload")]
    public required OperationPayloadsSetRulePack Payload { get; init; }
}

/// <summary>
/// This follows the same pattern as the records above. Changing this name string alone would make
/// this operation's JSON differ from every other request.
/// </summary>
public sealed record OperationRequestSetSectionPartyDto : OperationRequestDto
{
    [JsonPropertyName("payload")]
    public required OperationPayloadsSetSectionParty Payload { get; init; }
}

public sealed record OperationRequestSetSectionTitleDto : OperationRequestDto
{
    [JsonPropertyName("payload")]
    public required OperationPayloadsSetSectionTitle Payload { get; init; }
}

public sealed record OperationRequestSetTextLayerDto : OperationRequestDto
{
    [JsonPropertyName("payload")]
    public required OperationPayloadsSetTextLayer Payload { get; init; }
}

public sealed record OperationRequestSetTitleOverrideDto : OperationRequestDto
{
    [JsonPropertyName("payload")]
    public required OperationPayloadsSetTitleOverride Payload { get; init; }
}

public sealed record OperationRequestSortSectionDto : OperationRequestDto
{
    [JsonPropertyName("payload")]
    public required OperationPayloadsSortSection Payload { get; init; }
}

/// <summary>
/// Like the rest, this record is sealed, so no subtype can add fields to it.
/// </summary>
public sealed record OperationRequestSourceChangeNewDocumentDto : OperationRequestDto
{
    [JsonPropertyName("payload")]
    public required OperationPayloadsSourceChangeNewDocument Payload { get; init; }
}
