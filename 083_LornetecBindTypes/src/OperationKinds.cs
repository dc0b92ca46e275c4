/*
 * Defines one sealed record per operation kind, each deriving from Operation and adding only a
 * required "payload" whose type matches the kind. That type is the OperationPayloads record of the
 * same name, NewBundleDto for CreateBundle, or EmptyDto for DiscardRevision. Each record here
 * holds the same payload type as the OperationBody record of its kind, so one payload value can be
 * placed in either wrapper unchanged.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

// Each kind carries its payload under "payload"; the "kind" discriminator on Operation selects the record.

public sealed record OperationCreateAudience : Operation
{
	/// <summary>
	/// Payload is init-only, so changing a payload means building a new record, for example with a
	/// with-expression, instead of assigning to it.
	/// </summary>
	[JsonPropertyName("payload")]
	public required OperationPayloadsCreateAudience Payload { get; init; }
}

public sealed record OperationCreateBundle : Operation
{
	/// <summary>
	/// NewBundleDto is the payload here, as in OperationBodyCreateBundle, so the bundle details of
	/// a create look the same in both records.
	/// </summary>
	[JsonPropertyName("payload")]
	public required NewBundleDto Payload { get; init; }
}

public sealed record OperationCreateRedactionSet : Operation
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsCreateRedactionSet Payload { get; init; }
}

public sealed record OperationCustomiseRulePack : Operation
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsCustomiseRulePack Payload { get; init; }
}

public sealed record OperationDiscardRevision : Operation
{
	/// <summary>
	/// A required EmptyDto must still appear as "payload" in the JSON; System.Text.Json refuses a
	/// DiscardRevision operation that lacks the key.
	/// </summary>
	[JsonPropertyName("payload")]
	public required EmptyDto Payload { get; init; }
}

public sealed record OperationDuplicateBundle : Operation
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsDuplicateBundle Payload { get; init; }
}

public sealed record OperationFillPlaceholder : Operation
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsFillPlaceholder Payload { get; init; }
}

public sealed record OperationGroup : Operation
{
	/// <summary>
	/// Shares OperationPayloadsGroup with OperationBodyGroup, so editing that payload record
	/// changes the JSON of both.
	/// </summary>
	[JsonPropertyName("payload")]
	public required OperationPayloadsGroup Payload { get; init; }
}

public sealed record OperationKeepOriginalSize : Operation
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsKeepOriginalSize Payload { get; init; }
}

public sealed record OperationLink : Operation
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsLink Payload { get; init; }
}

public sealed record OperationMany : Operation
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsMany Payload { get; init; }
}

public sealed record OperationMoveEntry : Operation
{
	/// <summary>
	/// OperationPayloadsMoveEntry also serves OperationRequestMoveEntryDto and
	/// OperationBodyMoveEntry, so one move payload fits the request, the operation and the body.
	/// </summary>
	[JsonPropertyName("payload")]
	public required OperationPayloadsMoveEntry Payload { get; init; }
}

public sealed record OperationRelink : Operation
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsRelink Payload { get; init; }
}

public sealed record OperationRemoveFromLibrary : Operation
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsRemoveFromLibrary Payload { get; init; }
}

public sealed record OperationRemoveMatterTerm : Operation
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsRemoveMatterTerm Payload { get; init; }
}

/// <summary>
/// Two operations are equal only when their runtime types match and their payloads and any
/// Operation members are equal by record equality.
/// </summary>
public sealed record OperationRemoveNode : Operation
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsRemoveNode Payload { get; init; }
}

public sealed record OperationRemoveSource : Operation
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsRemoveSource Payload { get; init; }
}

public sealed record OperationRenameBundle : Operation
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsRenameBundle Payload { get; init; }
}

public sealed record OperationSetAudience : Operation
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSetAudience Payload { get; init; }
}

public sealed record OperationSetBundleDetails : Operation
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSetBundleDetails Payload { get; init; }
}

public sealed record OperationSetDocumentDetails : Operation
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSetDocumentDetails Payload { get; init; }
}

public sealed record OperationSetEntryNote : Operation
{
	/// <summary>
	/// A record's ToString lists its members, so logging an operation of this kind also prints its
	/// payload.
	/// </summary>
	[JsonPropertyName("payload")]
	public required OperationPayloadsSetEntryNote Payload { get; init; }
}

public sealed record OperationSetEntryParty : Operation
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSetEntryParty Payload { get; init; }
}

public sealed record OperationSetEntryState : Operation
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSetEntryState Payload { get; init; }
}

public sealed record OperationSetEntryVersion : Operation
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSetEntryVersion Payload { get; init; }
}

public sealed record OperationSetMarkRects : Operation
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSetMarkRects Payload { get; init; }
}

/// <summary>
/// JsonPropertyName keeps the key as "payload" whatever naming policy the serializer options set.
/// </summary>
public sealed record OperationSetMatterDetails : Operation
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSetMatterDetails Payload { get; init; }
}

public sealed record OperationSetPageSelection : Operation
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSetPageSelection Payload { get; init; }
}

public sealed record OperationSetReason : Operation
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSetReason Payload { get; init; }
}

public sealed record OperationSetRedactionSet : Operation
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSetRedactionSet Payload { get; init; }
}

public sealed record OperationSetRulePack : Operation
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSetRulePack Payload { get; init; }
}

public sealed record OperationSetSectionParty : Operation
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSetSectionParty Payload { get; init; }
}

public sealed record OperationSetSectionTitle : Operation
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSetSectionTitle Payload { get; init; }
}

public sealed record OperationSetTextLayer : Operation
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSetTextLayer Payload { get; init; }
}

public sealed record OperationSetTitleOverride : Operation
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSetTitleOverride Payload { get; init; }
}

public sealed record OperationSortSection : Operation
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSortSection Payload { get; init; }
}

public sealed record OperationSourceChangeNewDocument : Operation
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSourceChangeNewDocument Payload { get; init; }
}

public sealed record OperationSplitSection : Operation
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSplitSection Payload { get; init; }
}

public sealed record OperationStartRevision : Operation
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsStartRevision Payload { get; init; }
}

/// <summary>
/// Like every record in this set, this one adds nothing but the payload; whatever else an operation
/// carries comes from the Operation base.
/// </summary>
public sealed record OperationUnlock : Operation
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsUnlock Payload { get; init; }
}
