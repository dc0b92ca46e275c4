/*
 * Defines the JSON wire shapes for operation requests. An abstract base record carries the fields
 * every request shares, and each sealed subclass adds one required, typed payload.
 * System.Text.Json picks the subclass from a "kind" discriminator, so one OperationRequestDto
 * property or list element can round-trip any registered request kind. Scope, target and origin
 * are required on all kinds; only the discriminator and the payload type differ between them.
 */
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;





#nullable enable annotations

#pragma warning disable 1591

namespace Lornetec.Bind.Types
{
    // Each JsonDerivedType pairs a concrete record with its "kind" string, and the order of these
    // attributes has no effect. Serializing through the base type writes that string under "kind",
    // and reading looks it up to choose the record. An unregistered or missing kind therefore
    // fails rather than producing the abstract base. A new request record needs its own line here,
    // and kind strings must stay unique; "sourceChange.newDocument" is one whole value, dot
    // included.
    [JsonDerivedType(typeof(OperationRequestSetEntryStateDto), "setEntryState")]
    [JsonDerivedType(typeof(OperationRequestSetMarkRectsDto), "setMarkRects")]
    [JsonDerivedType(typeof(OperationRequestSetEntryVersionDto), "setEntryVersion")]
    [JsonDerivedType(typeof(OperationRequestSetEntryNoteDto), "setEntryNote")]
    [JsonDerivedType(typeof(OperationRequestSetMatterDetailsDto), "setMatterDetails")]
    [JsonDerivedType(typeof(OperationRequestSetEntryPartyDto), "setEntryParty")]
    [JsonDerivedType(typeof(OperationRequestRedactPageAsImageDto), "redactPageAsImage")]
    [JsonDerivedType(typeof(OperationRequestSetReasonDto), "setReason")]
    [JsonDerivedType(typeof(OperationRequestSetRedactionSetDto), "setRedactionSet")]
    [JsonDerivedType(typeof(OperationRequestSetRulePackDto), "setRulePack")]
    [JsonDerivedType(typeof(OperationRequestSetSectionPartyDto), "setSectionParty")]
    [JsonDerivedType(typeof(OperationRequestSetSectionTitleDto), "setSectionTitle")]
    [JsonDerivedType(typeof(OperationRequestSetTextLayerDto), "setTextLayer")]
    [JsonDerivedType(typeof(OperationRequestSetTitleOverrideDto), "setTitleOverride")]
    [JsonDerivedType(typeof(OperationRequestSortSectionDto), "sortSection")]
    [JsonDerivedType(typeof(OperationRequestSourceChangeNewDocumentDto), "sourceChange.newDocument")]
    [JsonDerivedType(typeof(OperationRequestSplitSectionDto), "splitSection")]
    [JsonDerivedType(typeof(OperationRequestStartRevisionDto), "startRevision")]
    [JsonDerivedType(typeof(OperationRequestUpdateAudienceListDto), "updateAudienceList")]
    [JsonDerivedType(typeof(OperationRequestSetAudienceDto), "setAudience")]
    [JsonDerivedType(typeof(OperationRequestRotateDto), "rotate")]
    [JsonDerivedType(typeof(OperationRequestRestoreDto), "restore")]
    [JsonDerivedType(typeof(OperationRequestRenameBundleDto), "renameBundle")]
    [JsonDerivedType(typeof(OperationRequestRemoveSourceDto), "removeSource")]
    [JsonDerivedType(typeof(OperationRequestRemoveNodeDto), "removeNode")]
    [JsonDerivedType(typeof(OperationRequestRemoveMatterTermDto), "removeMatterTerm")]
    [JsonDerivedType(typeof(OperationRequestRemoveFromLibraryDto), "removeFromLibrary")]
    [JsonDerivedType(typeof(OperationRequestRelinkDto), "relink")]
    [JsonDerivedType(typeof(OperationRequestRedactRectsDto), "redactRects")]
    [JsonDerivedType(typeof(OperationRequestRedactPageDto), "redactPage")]
    [JsonDerivedType(typeof(OperationRequestRedactObjectDto), "redactObject")]
    [JsonDerivedType(typeof(OperationRequestRedactImageDto), "redactImage")]
    [JsonDerivedType(typeof(OperationRequestMoveEntryDto), "moveEntry")]
    [JsonDerivedType(typeof(OperationRequestSetPageSelectionDto), "setPageSelection")]
    [JsonDerivedType(typeof(OperationRequestUnlockDto), "unlock")]
    [JsonDerivedType(typeof(OperationRequestSetBundleDetailsDto), "setBundleDetails")]
    [JsonDerivedType(typeof(OperationRequestAddPlaceholderDto), "addPlaceholder")]
    [JsonDerivedType(typeof(OperationRequestAdoptVersionDto), "adoptVersion")]
    [JsonDerivedType(typeof(OperationRequestArchiveDto), "archive")]
    [JsonDerivedType(typeof(OperationRequestCreateAudienceDto), "createAudience")]
    [JsonDerivedType(typeof(OperationRequestCreateBundleDto), "createBundle")]
    [JsonDerivedType(typeof(OperationRequestCreateRedactionSetDto), "createRedactionSet")]
    [JsonDerivedType(typeof(OperationRequestCustomiseRulePackDto), "customiseRulePack")]
    [JsonDerivedType(typeof(OperationRequestAddSectionDto), "addSection")]
    [JsonDerivedType(typeof(OperationRequestAddMatterTermsDto), "addMatterTerms")]
    [JsonDerivedType(typeof(OperationRequestAddEntriesDto), "addEntries")]
    [JsonPolymorphic(TypeDiscriminatorPropertyName = "kind")]
    [JsonDerivedType(typeof(OperationRequestAddSourceDto), "addSource")]
    [JsonDerivedType(typeof(OperationRequestDiscardRevisionDto), "discardRevision")]
    [JsonDerivedType(typeof(OperationRequestDuplicateBundleDto), "duplicateBundle")]
    [JsonDerivedType(typeof(OperationRequestFillPlaceholderDto), "fillPlaceholder")]
    [JsonDerivedType(typeof(OperationRequestGroupDto), "group")]
    [JsonDerivedType(typeof(OperationRequestKeepOriginalSizeDto), "keepOriginalSize")]
    [JsonDerivedType(typeof(OperationRequestLinkDto), "link")]
    [JsonDerivedType(typeof(OperationRequestManyDto), "many")]
    [JsonDerivedType(typeof(OperationRequestSetDocumentDetailsDto), "setDocumentDetails")]
    [JsonDerivedType(typeof(OperationRequestAddVersionEntryDto), "addVersionEntry")]
    public abstract record OperationRequestDto
    {
        /// <summary>The scope an operation request applies to.</summary>
        [JsonPropertyName("scope")]
        public required OperationScope Scope { get; init; }

        /// <summary>Discriminated target for bundle/entry reference operations.</summary>
        [JsonPropertyName("target")]
        public required OperationRequestTargetDto Target { get; init; }

        // Like scope and target, this is required, so deserializing JSON without "origin" throws.
        // Unlike the optional fields below, it has no rule that omits it on write.
        [JsonPropertyName("origin")]
        public required Origin Origin { get; init; }

        /// <summary>Correlates multiple operations into one logical action.</summary>
        [JsonPropertyName("groupId")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? GroupId { get; init; }

        /// <summary>Propagation reach for this operation.</summary>
        [JsonPropertyName("reach")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public Reach? Reach { get; init; }

        // Dropped from the output when null and read back as null when absent, so on the wire a
        // null note and no note look the same.
        [JsonPropertyName("note")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? Note { get; init; }

        // A three-state flag. Null removes "stage" from the output, while true and false are both
        // written, so a receiver can tell an explicit false from an unset value.
        [JsonPropertyName("stage")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public bool? Stage { get; init; }
    }

    /// <summary>
    /// Serialized as "kind":"duplicateBundle" plus the base fields and a payload. Because this is a
    /// record, equality compares Scope, Target, Origin and the optional base fields as well as
    /// Payload.
    /// </summary>
    public sealed record OperationRequestDuplicateBundleDto : OperationRequestDto
    {
        /// <summary>
        /// Required, so a duplicateBundle request without "payload" fails to deserialize. Every
        /// subclass reuses the name "payload"; only its type changes with the kind.
        /// </summary>
        [JsonPropertyName("payload")]
        public required OperationPayloadsDuplicateBundle Payload { get; init; }
    }

    /// <summary>
    /// Registered as "fillPlaceholder". Being sealed, it cannot be subclassed into another kind
    /// that reuses this mapping.
    /// </summary>
    public sealed record OperationRequestFillPlaceholderDto : OperationRequestDto
    {
        /// <summary>
        /// The payload's type comes from the request's "kind", not from anything inside the payload
        /// JSON.
        /// </summary>
        [JsonPropertyName("payload")]
        public required OperationPayloadsFillPlaceholder Payload { get; init; }
    }

    /// <summary>
    /// Registered as "group". This is a request kind in its own right and is separate from the base
    /// GroupId field, which only ties separate requests together.
    /// </summary>
    public sealed record OperationRequestGroupDto : OperationRequestDto
    {
        /// <summary>
        /// Required; missing "payload" throws on read.
        /// </summary>
        [JsonPropertyName("payload")]
        public required OperationPayloadsGroup Payload { get; init; }
    }

    /// <summary>
    /// Registered as "keepOriginalSize"; it carries the same base fields as every other kind.
    /// </summary>
    public sealed record OperationRequestKeepOriginalSizeDto : OperationRequestDto
    {
        /// <summary>
        /// Required, and deserialized as OperationPayloadsKeepOriginalSize whenever the kind
        /// matches.
        /// </summary>
        [JsonPropertyName("payload")]
        public required OperationPayloadsKeepOriginalSize Payload { get; init; }
    }

    /// <summary>
    /// Registered as "link", which is a different discriminator from "relink".
    /// </summary>
    public sealed record OperationRequestLinkDto : OperationRequestDto
    {
        /// <summary>
        /// Required; a link request without "payload" is rejected during deserialization.
        /// </summary>
        [JsonPropertyName("payload")]
        public required OperationPayloadsLink Payload { get; init; }
    }

    /// <summary>
    /// Registered as "many". Its base Scope, Target and Origin are still required, like those of
    /// any other kind.
    /// </summary>
    public sealed record OperationRequestManyDto : OperationRequestDto
    {
        /// <summary>
        /// Required and typed as OperationPayloadsMany. Its shape is set by that type, not by this
        /// record.
        /// </summary>
        [JsonPropertyName("payload")]
        public required OperationPayloadsMany Payload { get; init; }
    }





}

#pragma warning restore 1591
#nullable restore
