/*
 * Defines the JSON form of an operation: an abstract base record holds the fields shared by every
 * operation, and sealed derived records each add a typed payload under "payload". System.Text.Json
 * writes a "kind" discriminator when serializing through the base type and reads it back to choose
 * the derived record, so the kind strings are the stored contract. Base fields marked nullable are
 * left out of the output when null, while required members must be given in the object
 * initializer. CS0618 obsolete-member warnings are turned off for the whole file.
 */
#pragma warning disable CS0618 // Type or member is obsolete

using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

// Each kind string maps to exactly one derived record, so renaming a string or removing a mapping
// stops previously written JSON carrying that kind from reading back as the same type. A new
// operation record needs its own entry here to round-trip through the base type. Entries are in
// alphabetical order of kind string; the order has no effect on behaviour.
[JsonPolymorphic(TypeDiscriminatorPropertyName = "kind")]
[JsonDerivedType(typeof(OperationAddEntries), "addEntries")]
[JsonDerivedType(typeof(OperationAddMatterTerms), "addMatterTerms")]
[JsonDerivedType(typeof(OperationAddPlaceholder), "addPlaceholder")]
[JsonDerivedType(typeof(OperationAddSection), "addSection")]
[JsonDerivedType(typeof(OperationAddSource), "addSource")]
[JsonDerivedType(typeof(OperationAddVersionEntry), "addVersionEntry")]
[JsonDerivedType(typeof(OperationAdoptVersion), "adoptVersion")]
[JsonDerivedType(typeof(OperationArchive), "archive")]
[JsonDerivedType(typeof(OperationCreateAudience), "createAudience")]
[JsonDerivedType(typeof(OperationCreateBundle), "createBundle")]
[JsonDerivedType(typeof(OperationCreateRedactionSet), "createRedactionSet")]
[JsonDerivedType(typeof(OperationCustomiseRulePack), "customiseRulePack")]
[JsonDerivedType(typeof(OperationDiscardRevision), "discardRevision")]
[JsonDerivedType(typeof(OperationDuplicateBundle), "duplicateBundle")]
[JsonDerivedType(typeof(OperationFillPlaceholder), "fillPlaceholder")]
[JsonDerivedType(typeof(OperationGroup), "group")]
[JsonDerivedType(typeof(OperationKeepOriginalSize), "keepOriginalSize")]
[JsonDerivedType(typeof(OperationLink), "link")]
[JsonDerivedType(typeof(OperationMany), "many")]
[JsonDerivedType(typeof(OperationMoveEntry), "moveEntry")]
[JsonDerivedType(typeof(OperationRedactImage), "redactImage")]
[JsonDerivedType(typeof(OperationRedactObject), "redactObject")]
[JsonDerivedType(typeof(OperationRedactPage), "redactPage")]
[JsonDerivedType(typeof(OperationRedactPageAsImage), "redactPageAsImage")]
[JsonDerivedType(typeof(OperationRedactRects), "redactRects")]
[JsonDerivedType(typeof(OperationRelink), "relink")]
[JsonDerivedType(typeof(OperationRemoveFromLibrary), "removeFromLibrary")]
[JsonDerivedType(typeof(OperationRemoveMatterTerm), "removeMatterTerm")]
[JsonDerivedType(typeof(OperationRemoveNode), "removeNode")]
[JsonDerivedType(typeof(OperationRemoveSource), "removeSource")]
[JsonDerivedType(typeof(OperationRenameBundle), "renameBundle")]
[JsonDerivedType(typeof(OperationRestore), "restore")]
[JsonDerivedType(typeof(OperationRotate), "rotate")]
[JsonDerivedType(typeof(OperationSetAudience), "setAudience")]
[JsonDerivedType(typeof(OperationSetBundleDetails), "setBundleDetails")]
[JsonDerivedType(typeof(OperationSetDocumentDetails), "setDocumentDetails")]
[JsonDerivedType(typeof(OperationSetEntryNote), "setEntryNote")]
[JsonDerivedType(typeof(OperationSetEntryParty), "setEntryParty")]
[JsonDerivedType(typeof(OperationSetEntryState), "setEntryState")]
[JsonDerivedType(typeof(OperationSetEntryVersion), "setEntryVersion")]
[JsonDerivedType(typeof(OperationSetMarkRects), "setMarkRects")]
[JsonDerivedType(typeof(OperationSetMatterDetails), "setMatterDetails")]
[JsonDerivedType(typeof(OperationSetPageSelection), "setPageSelection")]
[JsonDerivedType(typeof(OperationSetReason), "setReason")]
[JsonDerivedType(typeof(OperationSetRedactionSet), "setRedactionSet")]
[JsonDerivedType(typeof(OperationSetRulePack), "setRulePack")]
[JsonDerivedType(typeof(OperationSetSectionParty), "setSectionParty")]
[JsonDerivedType(typeof(OperationSetSectionTitle), "setSectionTitle")]
[JsonDerivedType(typeof(OperationSetTextLayer), "setTextLayer")]
[JsonDerivedType(typeof(OperationSetTitleOverride), "setTitleOverride")]
[JsonDerivedType(typeof(OperationSortSection), "sortSection")]
[JsonDerivedType(typeof(OperationSourceChangeNewDocument), "sourceChange.newDocument")]
[JsonDerivedType(typeof(OperationSplitSection), "splitSection")]
[JsonDerivedType(typeof(OperationStartRevision), "startRevision")]
[JsonDerivedType(typeof(OperationUnlock), "unlock")]
[JsonDerivedType(typeof(OperationUpdateAudienceList), "updateAudienceList")]
public abstract record Operation
{
	// Required members are required both by the compiler and by System.Text.Json, so JSON without
	// "id", "scope", "summary", "origin" or "history" fails to deserialize instead of producing a
	// default.
	[JsonPropertyName("id")]
	public required string Id { get; init; }

	[JsonPropertyName("scope")]
	public required OperationScope Scope { get; init; }

	// With WhenWritingNull, a null value writes no property at all, and reading JSON without the
	// property leaves it null, so absent and null mean the same thing.
	[JsonPropertyName("documentId")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public string? DocumentId { get; init; }

	// Being nullable, page 0 is still written as "page": 0 and only null is left out; for example
	// Page = 0 and Page = null give different JSON.
	[JsonPropertyName("page")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public int? Page { get; init; }

	[JsonPropertyName("sourceVersion")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public int? SourceVersion { get; init; }

	[JsonPropertyName("bundleId")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public string? BundleId { get; init; }

	[JsonPropertyName("summary")]
	public required string Summary { get; init; }

	[JsonPropertyName("origin")]
	public required Origin Origin { get; init; }

	[JsonPropertyName("groupId")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public string? GroupId { get; init; }

	// The same omit-when-null rule applies whether Reach is a class or a struct, since the
	// property is declared nullable either way.
	[JsonPropertyName("reach")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public Reach? Reach { get; init; }

	[JsonPropertyName("batchId")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public string? BatchId { get; init; }

	[JsonPropertyName("markId")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public string? MarkId { get; init; }

	[JsonPropertyName("note")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public string? Note { get; init; }

	// Unlike the optional fields, history is always written, so an empty list appears as an empty
	// JSON array rather than being dropped.
	[JsonPropertyName("history")]
	public required IReadOnlyList<HistoryRecord> History { get; init; }
}

/// <summary>
/// Every derived record uses the same "payload" property name, so the payload's C# type, and with
/// it the fields expected inside it, is fixed by the record that the kind discriminator selects.
/// </summary>
public sealed record OperationAddEntries : Operation
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsAddEntries Payload { get; init; }
}

public sealed record OperationAddMatterTerms : Operation
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsAddMatterTerms Payload { get; init; }
}

public sealed record OperationAddPlaceholder : Operation
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsAddPlaceholder Payload { get; init; }
}

public sealed record OperationAddSection : Operation
{
	[JsonPropertyName("payload")]
	public required OperationPayloadsAddSection Payload { get; init; }
}
