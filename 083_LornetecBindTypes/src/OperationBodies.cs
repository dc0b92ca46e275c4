/*
 * Defines one sealed record per operation kind, each deriving from OperationBody and adding only a
 * required "payload" whose type fits that kind. Most kinds take the OperationPayloads record of
 * the matching name. AddSource and CreateBundle take NewSourceDto and NewBundleDto, and Archive,
 * DiscardRevision, RedactPageAsImage and Restore take EmptyDto. Where a kind also has an Operation
 * or OperationRequestDto record, that record uses the same payload type, so one payload value fits
 * every wrapper of its kind unchanged.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

// The serializable bodies of the remaining kinds; "kind" on OperationBody selects the record.

public sealed record OperationBodyAddSource : OperationBody
{
	/// <summary>
	/// Takes NewSourceDto, not an OperationPayloads record, so a change to NewSourceDto also
	/// changes the JSON of this body and of the add-source request.
	/// </summary>
	[JsonPropertyName("payload")]
	public required NewSourceDto Payload { get; init; }
}

public sealed record OperationBodyAddVersionEntry : OperationBody
{
	/// <summary>
	/// Record equality compares the runtime type as well as Payload, so an AddVersionEntry body
	/// never equals a body of another kind, even with an equal payload.
	/// </summary>
	[JsonPropertyName("payload")]
	public required OperationPayloadsAddVersionEntry Payload { get; init; }
}

public sealed record OperationBodyAdoptVersion : OperationBody
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsAdoptVersion Payload { get; init; }
}

public sealed record OperationBodyArchive : OperationBody
{
	/// <summary>
	/// The payload stays required even though its type is EmptyDto: the JSON must hold a "payload"
	/// key, and System.Text.Json refuses to read a body of this kind without it.
	/// </summary>
	[JsonPropertyName("payload")]
	public required EmptyDto Payload { get; init; }
}

public sealed record OperationBodyCreateAudience : OperationBody
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsCreateAudience Payload { get; init; }
}

public sealed record OperationBodyCreateBundle : OperationBody
{
	/// <summary>
	/// Shares NewBundleDto with OperationCreateBundle, so both records write the same payload JSON
	/// for a new bundle.
	/// </summary>
	[JsonPropertyName("payload")]
	public required NewBundleDto Payload { get; init; }
}

public sealed record OperationBodyCreateRedactionSet : OperationBody
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsCreateRedactionSet Payload { get; init; }
}

public sealed record OperationBodyCustomiseRulePack : OperationBody
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsCustomiseRulePack Payload { get; init; }
}

public sealed record OperationBodyDiscardRevision : OperationBody
{
	/// <summary>
	/// Archive, DiscardRevision, RedactPageAsImage and Restore share EmptyDto, so only the record
	/// type, not the payload, tells these bodies apart.
	/// </summary>
	[JsonPropertyName("payload")]
	public required EmptyDto Payload { get; init; }
}

public sealed record OperationBodyDuplicateBundle : OperationBody
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsDuplicateBundle Payload { get; init; }
}

public sealed record OperationBodyFillPlaceholder : OperationBody
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsFillPlaceholder Payload { get; init; }
}

public sealed record OperationBodyGroup : OperationBody
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsGroup Payload { get; init; }
}

public sealed record OperationBodyKeepOriginalSize : OperationBody
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsKeepOriginalSize Payload { get; init; }
}

public sealed record OperationBodyLink : OperationBody
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsLink Payload { get; init; }
}

public sealed record OperationBodyMany : OperationBody
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsMany Payload { get; init; }
}

public sealed record OperationBodyMoveEntry : OperationBody
{
	/// <summary>
	/// OperationPayloadsMoveEntry is also the payload of OperationMoveEntry and
	/// OperationRequestMoveEntryDto, so a move's payload JSON is the same in a request, an
	/// operation and a body.
	/// </summary>
	[JsonPropertyName("payload")]
	public required OperationPayloadsMoveEntry Payload { get; init; }
}

public sealed record OperationBodyRedactImage : OperationBody
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsRedactImage Payload { get; init; }
}

public sealed record OperationBodyRedactObject : OperationBody
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsRedactObject Payload { get; init; }
}

public sealed record OperationBodyRedactPage : OperationBody
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsRedactPage Payload { get; init; }
}

public sealed record OperationBodyRedactPageAsImage : OperationBody
{
	/// <summary>
	/// Unlike the other redaction bodies, this kind takes the same EmptyDto as Archive and Restore
	/// rather than a payload record of its own.
	/// </summary>
	[JsonPropertyName("payload")]
	public required EmptyDto Payload { get; init; }
}

public sealed record OperationBodyRedactRects : OperationBody
{
	/// <summary>
	/// The same OperationPayloadsRedactRects is the payload of OperationRequestRedactRectsDto, so
	/// the request and the body write the same payload JSON.
	/// </summary>
	[JsonPropertyName("payload")]
	public required OperationPayloadsRedactRects Payload { get; init; }
}

public sealed record OperationBodyRelink : OperationBody
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsRelink Payload { get; init; }
}

public sealed record OperationBodyRemoveFromLibrary : OperationBody
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsRemoveFromLibrary Payload { get; init; }
}

public sealed record OperationBodyRemoveMatterTerm : OperationBody
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsRemoveMatterTerm Payload { get; init; }
}

public sealed record OperationBodyRemoveNode : OperationBody
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsRemoveNode Payload { get; init; }
}

public sealed record OperationBodyRemoveSource : OperationBody
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsRemoveSource Payload { get; init; }
}

public sealed record OperationBodyRenameBundle : OperationBody
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsRenameBundle Payload { get; init; }
}

public sealed record OperationBodyRestore : OperationBody
{
	/// <summary>
	/// OperationRequestRestoreDto also takes EmptyDto, so a restore request and its body carry the
	/// same payload type.
	/// </summary>
	[JsonPropertyName("payload")]
	public required EmptyDto Payload { get; init; }
}

public sealed record OperationBodyRotate : OperationBody
{
	/// <summary>
	/// JsonPropertyName fixes the key as "payload" whatever naming policy the serializer options
	/// set.
	/// </summary>
	[JsonPropertyName("payload")]
	public required OperationPayloadsRotate Payload { get; init; }
}

public sealed record OperationBodySetAudience : OperationBody
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSetAudience Payload { get; init; }
}

public sealed record OperationBodySetBundleDetails : OperationBody
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSetBundleDetails Payload { get; init; }
}

public sealed record OperationBodySetDocumentDetails : OperationBody
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSetDocumentDetails Payload { get; init; }
}

public sealed record OperationBodySetEntryNote : OperationBody
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSetEntryNote Payload { get; init; }
}

public sealed record OperationBodySetEntryParty : OperationBody
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSetEntryParty Payload { get; init; }
}

public sealed record OperationBodySetEntryState : OperationBody
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSetEntryState Payload { get; init; }
}

public sealed record OperationBodySetEntryVersion : OperationBody
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSetEntryVersion Payload { get; init; }
}

public sealed record OperationBodySetMarkRects : OperationBody
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSetMarkRects Payload { get; init; }
}

public sealed record OperationBodySetMatterDetails : OperationBody
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSetMatterDetails Payload { get; init; }
}

public sealed record OperationBodySetPageSelection : OperationBody
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSetPageSelection Payload { get; init; }
}

public sealed record OperationBodySetReason : OperationBody
{
	/// <summary>
	/// As with every required property here, code that builds this record without Payload in its
	/// initializer does not compile.
	/// </summary>
	[JsonPropertyName("payload")]
	public required OperationPayloadsSetReason Payload { get; init; }
}

public sealed record OperationBodySetRedactionSet : OperationBody
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSetRedactionSet Payload { get; init; }
}

public sealed record OperationBodySetRulePack : OperationBody
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSetRulePack Payload { get; init; }
}

public sealed record OperationBodySetSectionParty : OperationBody
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSetSectionParty Payload { get; init; }
}

public sealed record OperationBodySetSectionTitle : OperationBody
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSetSectionTitle Payload { get; init; }
}

public sealed record OperationBodySetTextLayer : OperationBody
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSetTextLayer Payload { get; init; }
}

public sealed record OperationBodySetTitleOverride : OperationBody
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSetTitleOverride Payload { get; init; }
}

public sealed record OperationBodySortSection : OperationBody
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSortSection Payload { get; init; }
}

public sealed record OperationBodySourceChangeNewDocument : OperationBody
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSourceChangeNewDocument Payload { get; init; }
}

public sealed record OperationBodySplitSection : OperationBody
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSplitSection Payload { get; init; }
}

public sealed record OperationBodyStartRevision : OperationBody
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsStartRevision Payload { get; init; }
}

public sealed record OperationBodyUnlock : OperationBody
{
	/// <summary>
	/// The payload type matches OperationUnlock's, so an unlock payload can move between the
	/// operation and the body unchanged.
	/// </summary>
	[JsonPropertyName("payload")]
	public required OperationPayloadsUnlock Payload { get; init; }
}

public sealed record OperationBodyUpdateAudienceList : OperationBody
{
	/// <summary>
	/// This record declares no "kind" value of its own; the value that selects it lives with
	/// OperationBody, so adding or renaming a body record touches both places.
	/// </summary>
	[JsonPropertyName("payload")]
	public required OperationPayloadsUpdateAudienceList Payload { get; init; }
}
