/*
 * Defines one sealed request record per operation kind, each deriving from OperationRequestDto and
 * adding a required "payload" of the kind's type. Where an OperationBody record of the same kind
 * exists, it uses the same payload type. That includes NewSourceDto for AddSource and EmptyDto for
 * RedactPageAsImage and Restore, so a request's payload can be placed in the matching body without
 * conversion.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

// Requests of the remaining kinds add only a typed payload to the shared OperationRequestDto fields.

public sealed record OperationRequestAddEntriesDto : OperationRequestDto
{
	/// <summary>
	/// A null parentId or index is left out of the written payload, so a drop that gives neither
	/// writes only "documentIds".
	/// </summary>
	[JsonPropertyName("payload")]
	public required OperationPayloadsAddEntries Payload { get; init; }
}

public sealed record OperationRequestAddMatterTermsDto : OperationRequestDto
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsAddMatterTerms Payload { get; init; }
}

public sealed record OperationRequestAddPlaceholderDto : OperationRequestDto
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsAddPlaceholder Payload { get; init; }
}

public sealed record OperationRequestAddSectionDto : OperationRequestDto
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsAddSection Payload { get; init; }
}

/// <summary>
/// NewSourceDto is also the payload of OperationBodyAddSource, so the new source described here has
/// the same JSON in the body.
/// </summary>
public sealed record OperationRequestAddSourceDto : OperationRequestDto
{
	[JsonPropertyName("payload")]
	public required NewSourceDto Payload { get; init; }
}

public sealed record OperationRequestMoveEntryDto : OperationRequestDto
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsMoveEntry Payload { get; init; }
}

public sealed record OperationRequestRedactImageDto : OperationRequestDto
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsRedactImage Payload { get; init; }
}

public sealed record OperationRequestRedactObjectDto : OperationRequestDto
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsRedactObject Payload { get; init; }
}

public sealed record OperationRequestRedactPageDto : OperationRequestDto
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsRedactPage Payload { get; init; }
}

public sealed record OperationRequestRedactPageAsImageDto : OperationRequestDto
{
	/// <summary>
	/// The required EmptyDto must still be sent under a "payload" key; System.Text.Json rejects a
	/// request of this kind without it.
	/// </summary>
	[JsonPropertyName("payload")]
	public required EmptyDto Payload { get; init; }
}

/// <summary>
/// A null reasonCode, intent or snippet is left out of the payload JSON, while redactionSetId and
/// rects are always written.
/// </summary>
public sealed record OperationRequestRedactRectsDto : OperationRequestDto
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsRedactRects Payload { get; init; }
}

public sealed record OperationRequestRelinkDto : OperationRequestDto
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsRelink Payload { get; init; }
}

/// <summary>
/// fromBundles is nullable and omitted when null, so a payload of {} reads as a removal with the
/// flag unset.
/// </summary>
public sealed record OperationRequestRemoveFromLibraryDto : OperationRequestDto
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsRemoveFromLibrary Payload { get; init; }
}

public sealed record OperationRequestRemoveMatterTermDto : OperationRequestDto
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsRemoveMatterTerm Payload { get; init; }
}

public sealed record OperationRequestRemoveNodeDto : OperationRequestDto
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsRemoveNode Payload { get; init; }
}

public sealed record OperationRequestRemoveSourceDto : OperationRequestDto
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsRemoveSource Payload { get; init; }
}

public sealed record OperationRequestRenameBundleDto : OperationRequestDto
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsRenameBundle Payload { get; init; }
}

/// <summary>
/// Restore and RedactPageAsImage share EmptyDto, so only the request record type tells them apart;
/// record equality includes that type, so two such requests with equal fields still differ.
/// </summary>
public sealed record OperationRequestRestoreDto : OperationRequestDto
{
	[JsonPropertyName("payload")]
	public required EmptyDto Payload { get; init; }
}

public sealed record OperationRequestRotateDto : OperationRequestDto
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsRotate Payload { get; init; }
}

public sealed record OperationRequestSetAudienceDto : OperationRequestDto
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSetAudience Payload { get; init; }
}

public sealed record OperationRequestSetBundleDetailsDto : OperationRequestDto
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSetBundleDetails Payload { get; init; }
}

public sealed record OperationRequestSetDocumentDetailsDto : OperationRequestDto
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSetDocumentDetails Payload { get; init; }
}

public sealed record OperationRequestSetEntryNoteDto : OperationRequestDto
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSetEntryNote Payload { get; init; }
}

public sealed record OperationRequestSetEntryPartyDto : OperationRequestDto
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSetEntryParty Payload { get; init; }
}

public sealed record OperationRequestSetEntryStateDto : OperationRequestDto
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSetEntryState Payload { get; init; }
}

public sealed record OperationRequestSetEntryVersionDto : OperationRequestDto
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSetEntryVersion Payload { get; init; }
}

/// <summary>
/// This request and OperationBodySetMarkRects take the same OperationPayloadsSetMarkRects, so its
/// payload JSON is identical in both.
/// </summary>
public sealed record OperationRequestSetMarkRectsDto : OperationRequestDto
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsSetMarkRects Payload { get; init; }
}
