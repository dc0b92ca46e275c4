/*
 * Declares the fixed sets of values that this program exchanges as JSON. Every enum here uses
 * JsonStringEnumConverter<T> as its converter, so System.Text.Json writes each value as the string
 * in its JsonStringEnumMemberName attribute rather than as its number or its C# name. Reading maps
 * those strings back to members, so the attribute strings, not the member names, are the contract
 * with whatever produces or consumes the JSON. The types share no state and need no call order.
 * Each member's integer value comes from its place in the declaration, starting at zero, and that
 * also fixes each type's default value.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>One kind of problem met while reading or publishing the library.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<LibraryDiagnosticKey>))]
public enum LibraryDiagnosticKey
{
    /// <summary>
    /// Every wire name here carries a "library" prefix, unlike the matching reasons in
    /// LibraryPublishResultRefused, so "libraryTemplateMissing" and "templateMissing" are separate
    /// strings and a value of one type cannot be read as the other. LibraryItemSkipped is declared
    /// first, so it has value 0 and is what default(LibraryDiagnosticKey) yields.
    /// </summary>
    [JsonStringEnumMemberName("libraryItemSkipped")] LibraryItemSkipped,
    [JsonStringEnumMemberName("libraryLocalUnreadable")] LibraryLocalUnreadable,
    [JsonStringEnumMemberName("libraryLocalWriteFailed")] LibraryLocalWriteFailed,
    [JsonStringEnumMemberName("libraryTemplateMismatch")] LibraryTemplateMismatch,
    [JsonStringEnumMemberName("libraryTemplateMissing")] LibraryTemplateMissing,
    [JsonStringEnumMemberName("libraryTemplateRefused")] LibraryTemplateRefused,
    [JsonStringEnumMemberName("libraryTemplateUncheckable")] LibraryTemplateUncheckable,
    [JsonStringEnumMemberName("libraryUnreachable")] LibraryUnreachable,
    [JsonStringEnumMemberName("libraryVersionMissing")] LibraryVersionMissing,
    [JsonStringEnumMemberName("libraryVersionUnreadable")] LibraryVersionUnreadable,
}

/// <summary>Why a library publish did not complete.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<LibraryPublishResultRefused>))]
public enum LibraryPublishResultRefused
{
    /// <summary>
    /// Invalid is value 0 and so the default of this type, which means an unset field reads as
    /// Invalid rather than as having no reason. A JSON string outside these eleven names, such as
    /// "libraryTemplateMissing", fails to deserialize instead of mapping to a near match.
    /// </summary>
    [JsonStringEnumMemberName("invalid")] Invalid,
    [JsonStringEnumMemberName("locked")] Locked,
    [JsonStringEnumMemberName("noteRequired")] NoteRequired,
    [JsonStringEnumMemberName("outOfDate")] OutOfDate,
    [JsonStringEnumMemberName("templateMissing")] TemplateMissing,
    [JsonStringEnumMemberName("templateRefused")] TemplateRefused,
    [JsonStringEnumMemberName("templateUncheckable")] TemplateUncheckable,
    [JsonStringEnumMemberName("unreachable")] Unreachable,
    [JsonStringEnumMemberName("versionMissing")] VersionMissing,
    [JsonStringEnumMemberName("versionTaken")] VersionTaken,
    [JsonStringEnumMemberName("writeFailed")] WriteFailed,
}

/// <summary>Why a licence could not be activated.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<LicenceActivateError>))]
public enum LicenceActivateError
{
    /// <summary>
    /// CouldNotConnect has value 0, so default(LicenceActivateError) is a connection failure. Other
    /// is an ordinary member written as "other", and unknown JSON strings do not fall back to it;
    /// they fail to deserialize.
    /// </summary>
    [JsonStringEnumMemberName("couldNotConnect")] CouldNotConnect,
    [JsonStringEnumMemberName("expired")] Expired,
    [JsonStringEnumMemberName("notFound")] NotFound,
    [JsonStringEnumMemberName("other")] Other,
    [JsonStringEnumMemberName("preview")] Preview,
    [JsonStringEnumMemberName("productMismatch")] ProductMismatch,
    [JsonStringEnumMemberName("tooMany")] TooMany,
}

/// <summary>Why a link is flagged with a warning.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<LinkWarningReason>))]
public enum LinkWarningReason
{
    /// <summary>
    /// There are only two reasons, with InRedaction as value 0. They are written as the strings
    /// "inRedaction" and "targetNotOutput".
    /// </summary>
    [JsonStringEnumMemberName("inRedaction")] InRedaction,
    [JsonStringEnumMemberName("targetNotOutput")] TargetNotOutput,
}

/// <summary>What a mark is anchored to.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<MarkAnchor>))]
public enum MarkAnchor
{
    /// <summary>
    /// MarkAnchor and MarkShape share the strings "image", "object" and "page" but are separate
    /// types, so the same string decodes to a different member depending on which property holds
    /// it. Anchors add PageRegion and Text, while shapes have Rects instead.
    /// </summary>
    [JsonStringEnumMemberName("image")] Image,
    [JsonStringEnumMemberName("object")] Object,
    [JsonStringEnumMemberName("page")] Page,
    [JsonStringEnumMemberName("pageRegion")] PageRegion,
    [JsonStringEnumMemberName("text")] Text,
}

/// <summary>What carrying a mark over came to.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<MarkCarryMatch>))]
public enum MarkCarryMatch
{
    /// <summary>
    /// There are three outcomes. Aligning is declared first, so it is the value 0 default wherever
    /// a carry result is left unset.
    /// </summary>
    [JsonStringEnumMemberName("aligning")] Aligning,
    [JsonStringEnumMemberName("matched")] Matched,
    [JsonStringEnumMemberName("needsPlacement")] NeedsPlacement,
}

/// <summary>How a mark was placed: over the actual text, or by hand.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<MarkCarryPlacedBy>))]
public enum MarkCarryPlacedBy
{
    /// <summary>
    /// Manual is value 0 and Text is 1, and on the wire they are the lowercase strings "manual" and
    /// "text".
    /// </summary>
    [JsonStringEnumMemberName("manual")] Manual,
    [JsonStringEnumMemberName("text")] Text,
}

/// <summary>What kind of mark this is.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<MarkKind>))]
public enum MarkKind
{
    /// <summary>
    /// MarkKind and MarkObjectKind both use the string "annotation", yet MarkKind.Annotation and
    /// MarkObjectKind.Annotation are values of distinct types, and the language gives no implicit
    /// conversion between them.
    /// </summary>
    [JsonStringEnumMemberName("annotation")] Annotation,
    [JsonStringEnumMemberName("link")] Link,
    [JsonStringEnumMemberName("redaction")] Redaction,
}

/// <summary>Which kind of object a mark covers.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<MarkObjectKind>))]
public enum MarkObjectKind
{
    /// <summary>
    /// There are four kinds of covered object. Field, Metadata and Outline have no counterpart in
    /// MarkKind.
    /// </summary>
    [JsonStringEnumMemberName("annotation")] Annotation,
    [JsonStringEnumMemberName("field")] Field,
    [JsonStringEnumMemberName("metadata")] Metadata,
    [JsonStringEnumMemberName("outline")] Outline,
}

/// <summary>Which form a mark's shape takes: drawn rectangles, a whole page or image, or an object.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<MarkShape>))]
public enum MarkShape
{
    /// <summary>
    /// Rects is declared last, so it has value 3. Reordering these members would change their
    /// integers but leave their JSON strings as they are.
    /// </summary>
    [JsonStringEnumMemberName("image")] Image,
    [JsonStringEnumMemberName("object")] Object,
    [JsonStringEnumMemberName("page")] Page,
    [JsonStringEnumMemberName("rects")] Rects,
}

/// <summary>Which part of the matter a change touched.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<MatterChangeKind>))]
public enum MatterChangeKind
{
    /// <summary>
    /// There are nine change kinds, and multi-word strings stay in camelCase: BundleDetails is
    /// written as "bundleDetails" and SourceChanges as "sourceChanges". Note that "sources" and
    /// "sourceChanges" are distinct values.
    /// </summary>
    [JsonStringEnumMemberName("bundle")] Bundle,
    [JsonStringEnumMemberName("bundleDetails")] BundleDetails,
    [JsonStringEnumMemberName("finals")] Finals,
    [JsonStringEnumMemberName("library")] Library,
    [JsonStringEnumMemberName("matterTerms")] MatterTerms,
    [JsonStringEnumMemberName("ops")] Ops,
    [JsonStringEnumMemberName("records")] Records,
    [JsonStringEnumMemberName("sourceChanges")] SourceChanges,
    [JsonStringEnumMemberName("sources")] Sources,
}

/// <summary>Where a matter location is picked from: the document management system or the local disk.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<MatterPickLocationRequestFrom>))]
public enum MatterPickLocationRequestFrom
{
    /// <summary>
    /// Dms is written in lowercase as "dms", and Local as "local". Dms, declared first, is the
    /// default.
    /// </summary>
    [JsonStringEnumMemberName("dms")] Dms,
    [JsonStringEnumMemberName("local")] Local,
}

/// <summary>What the location is for.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<MatterPickLocationRequestPurpose>))]
public enum MatterPickLocationRequestPurpose
{
    /// <summary>
    /// SaveAs is written as "saveAs". Open is value 0 and so the default purpose.
    /// </summary>
    [JsonStringEnumMemberName("open")] Open,
    [JsonStringEnumMemberName("saveAs")] SaveAs,
}

/// <summary>What a matter record covers.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<MatterRecordKind>))]
public enum MatterRecordKind
{
    /// <summary>
    /// Multi-word kinds are camelCase on the wire: AuditReport is written as "auditReport" and
    /// DeleteBundle as "deleteBundle". AuditReport is the default.
    /// </summary>
    [JsonStringEnumMemberName("auditReport")] AuditReport,
    [JsonStringEnumMemberName("deleteBundle")] DeleteBundle,
    [JsonStringEnumMemberName("export")] Export,
    [JsonStringEnumMemberName("pack")] Pack,
}

/// <summary>One tab of the bundle workspace.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<MatterTab>))]
public enum MatterTab
{
    /// <summary>
    /// Build is value 0 and so default(MatterTab). Redact is 1 and Review is 2.
    /// </summary>
    [JsonStringEnumMemberName("build")] Build,
    [JsonStringEnumMemberName("redact")] Redact,
    [JsonStringEnumMemberName("review")] Review,
}

/// <summary>What a matter search term does.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<MatterTermUse>))]
public enum MatterTermUse
{
    /// <summary>
    /// NotPersonal is written as "notPersonal". Find is value 0 and so the default.
    /// </summary>
    [JsonStringEnumMemberName("find")] Find,
    [JsonStringEnumMemberName("notPersonal")] NotPersonal,
}

/// <summary>What a name group points at: one address or one name.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<NameGroupRefType>))]
public enum NameGroupRefType
{
    /// <summary>
    /// Address and Name come first and are in alphabetical order by wire name. MatterTerms and
    /// NameAndMatterCards follow outside that order, which affects only their integers (2 and 3),
    /// not their strings.
    /// </summary>
    [JsonStringEnumMemberName("address")] Address,
    [JsonStringEnumMemberName("name")] Name,
    [JsonStringEnumMemberName("matterTerms")] MatterTerms,
    [JsonStringEnumMemberName("nameAndMatterCards")] NameAndMatterCards,
}

/// <summary>How a new bundle is seeded: an empty bundle, or one with sections.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<NewBundleSeed>))]
public enum NewBundleSeed
{
    /// <summary>
    /// Empty is value 0, so it is the default seed, and Sections is 1.
    /// </summary>
    [JsonStringEnumMemberName("empty")] Empty,
    [JsonStringEnumMemberName("sections")] Sections,
}

/// <summary>Why a document could not be scanned to its end.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<NotScannedReason>))]
public enum NotScannedReason
{
    /// <summary>
    /// There are six reasons. Some share a stem but differ on the wire, for example "failed"
    /// against "ocrFailed", and LowOcr is written as "lowOcr". Failed is the default.
    /// </summary>
    [JsonStringEnumMemberName("failed")] Failed,
    [JsonStringEnumMemberName("lowOcr")] LowOcr,
    [JsonStringEnumMemberName("namesNotScanned")] NamesNotScanned,
    [JsonStringEnumMemberName("needsPassword")] NeedsPassword,
    [JsonStringEnumMemberName("notEnglish")] NotEnglish,
    [JsonStringEnumMemberName("ocrFailed")] OcrFailed,
}

/// <summary>The status of one row in a numbering preview.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<NumberingRowStatus>))]
public enum NumberingRowStatus
{
    /// <summary>
    /// There are nine row statuses, with Added as value 0. SlipSheet and StruckOut are written as
    /// "slipSheet" and "struckOut", and Withdrawn, declared last, is value 8.
    /// </summary>
    [JsonStringEnumMemberName("added")] Added,
    [JsonStringEnumMemberName("excluded")] Excluded,
    [JsonStringEnumMemberName("moved")] Moved,
    [JsonStringEnumMemberName("placeholder")] Placeholder,
    [JsonStringEnumMemberName("removed")] Removed,
    [JsonStringEnumMemberName("slipSheet")] SlipSheet,
    [JsonStringEnumMemberName("struckOut")] StruckOut,
    [JsonStringEnumMemberName("unchanged")] Unchanged,
    [JsonStringEnumMemberName("withdrawn")] Withdrawn,
}

/// <summary>Which method a numbering choice resolves to.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<NumberingStyleMode>))]
public enum NumberingStyleMode
{
    /// <summary>
    /// IdentifierSeries is written as "identifierSeries" and PageNumbers as "pageNumbers". Bates is
    /// value 0 and so the default mode.
    /// </summary>
    [JsonStringEnumMemberName("bates")] Bates,
    [JsonStringEnumMemberName("identifierSeries")] IdentifierSeries,
    [JsonStringEnumMemberName("pageNumbers")] PageNumbers,
}

/// <summary>Where a page stands in text recognition.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<OcrState>))]
public enum OcrState
{
    /// <summary>
    /// Done is value 0, so an unset OcrState reads as recognition finished, not as Pending.
    /// </summary>
    [JsonStringEnumMemberName("done")] Done,
    [JsonStringEnumMemberName("notNeeded")] NotNeeded,
    [JsonStringEnumMemberName("pending")] Pending,
}

/// <summary>The closed set of operation kinds.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<OperationKind>))]
public enum OperationKind
{
    /// <summary>
    /// There are fifty-six operation kinds, numbered by declaration order from 0 (AddEntries) to 55
    /// (UpdateAudienceList). Inserting a member in the middle would renumber every later one while
    /// leaving every JSON string unchanged.
    /// </summary>
    [JsonStringEnumMemberName("addEntries")] AddEntries,
    [JsonStringEnumMemberName("addMatterTerms")] AddMatterTerms,
    [JsonStringEnumMemberName("addPlaceholder")] AddPlaceholder,
    [JsonStringEnumMemberName("addSection")] AddSection,
    [JsonStringEnumMemberName("addSource")] AddSource,
    [JsonStringEnumMemberName("addVersionEntry")] AddVersionEntry,
    [JsonStringEnumMemberName("adoptVersion")] AdoptVersion,
    [JsonStringEnumMemberName("archive")] Archive,
    [JsonStringEnumMemberName("createAudience")] CreateAudience,
    [JsonStringEnumMemberName("createBundle")] CreateBundle,
    [JsonStringEnumMemberName("createRedactionSet")] CreateRedactionSet,
    [JsonStringEnumMemberName("customiseRulePack")] CustomiseRulePack,
    [JsonStringEnumMemberName("discardRevision")] DiscardRevision,
    [JsonStringEnumMemberName("duplicateBundle")] DuplicateBundle,
    [JsonStringEnumMemberName("fillPlaceholder")] FillPlaceholder,
    [JsonStringEnumMemberName("group")] Group,
    [JsonStringEnumMemberName("keepOriginalSize")] KeepOriginalSize,
    [JsonStringEnumMemberName("link")] Link,
    [JsonStringEnumMemberName("many")] Many,
    [JsonStringEnumMemberName("moveEntry")] MoveEntry,
    [JsonStringEnumMemberName("redactImage")] RedactImage,
    [JsonStringEnumMemberName("redactObject")] RedactObject,
    [JsonStringEnumMemberName("redactPage")] RedactPage,
    [JsonStringEnumMemberName("redactPageAsImage")] RedactPageAsImage,
    [JsonStringEnumMemberName("redactRects")] RedactRects,
    [JsonStringEnumMemberName("relink")] Relink,
    [JsonStringEnumMemberName("removeFromLibrary")] RemoveFromLibrary,
    [JsonStringEnumMemberName("removeMatterTerm")] RemoveMatterTerm,
    [JsonStringEnumMemberName("removeNode")] RemoveNode,
    [JsonStringEnumMemberName("removeSource")] RemoveSource,
    [JsonStringEnumMemberName("renameBundle")] RenameBundle,
    [JsonStringEnumMemberName("restore")] Restore,
    [JsonStringEnumMemberName("rotate")] Rotate,
    [JsonStringEnumMemberName("setAudience")] SetAudience,
    [JsonStringEnumMemberName("setBundleDetails")] SetBundleDetails,
    [JsonStringEnumMemberName("setDocumentDetails")] SetDocumentDetails,
    [JsonStringEnumMemberName("setEntryNote")] SetEntryNote,
    [JsonStringEnumMemberName("setEntryParty")] SetEntryParty,
    [JsonStringEnumMemberName("setEntryState")] SetEntryState,
    [JsonStringEnumMemberName("setEntryVersion")] SetEntryVersion,
    [JsonStringEnumMemberName("setMarkRects")] SetMarkRects,
    [JsonStringEnumMemberName("setMatterDetails")] SetMatterDetails,
    [JsonStringEnumMemberName("setPageSelection")] SetPageSelection,
    [JsonStringEnumMemberName("setReason")] SetReason,
    [JsonStringEnumMemberName("setRedactionSet")] SetRedactionSet,
    [JsonStringEnumMemberName("setRulePack")] SetRulePack,
    [JsonStringEnumMemberName("setSectionParty")] SetSectionParty,
    [JsonStringEnumMemberName("setSectionTitle")] SetSectionTitle,
    [JsonStringEnumMemberName("setTextLayer")] SetTextLayer,
    [JsonStringEnumMemberName("setTitleOverride")] SetTitleOverride,
    [JsonStringEnumMemberName("sortSection")] SortSection,
    /// <summary>
    /// This is the only wire name here that contains a dot. The C# member name has no dot, yet
    /// SourceChangeNewDocument is read and written as "sourceChange.newDocument".
    /// </summary>
    [JsonStringEnumMemberName("sourceChange.newDocument")] SourceChangeNewDocument,
    [JsonStringEnumMemberName("splitSection")] SplitSection,
    [JsonStringEnumMemberName("startRevision")] StartRevision,
    [JsonStringEnumMemberName("unlock")] Unlock,
    [JsonStringEnumMemberName("updateAudienceList")] UpdateAudienceList,
}

/// <summary>How a matter term reached the register: offered by the analysis, or typed by the user.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<OperationPayloadsAddMatterTermsOrigin>))]
public enum OperationPayloadsAddMatterTermsOrigin
{
    /// <summary>
    /// Suggested is value 0, so it is the default origin, and Typed is 1. Both are written in
    /// lowercase.
    /// </summary>
    [JsonStringEnumMemberName("suggested")] Suggested,
    [JsonStringEnumMemberName("typed")] Typed,
}

/// <summary>Whether a page's text layer is added or withheld.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<OperationPayloadsSetTextLayerMode>))]
public enum OperationPayloadsSetTextLayerMode
{
    /// <summary>
    /// Add and Withhold are written as "add" and "withhold". Add is value 0 and so the default
    /// mode.
    /// </summary>
    [JsonStringEnumMemberName("add")] Add,
    [JsonStringEnumMemberName("withhold")] Withhold,
}

/// <summary>What a section is ordered by.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<OperationPayloadsSortSectionBy>))]
public enum OperationPayloadsSortSectionBy
{
    /// <summary>
    /// Date is value 0 and so the default sort key, and Title is 1.
    /// </summary>
    [JsonStringEnumMemberName("date")] Date,
    [JsonStringEnumMemberName("title")] Title,
}

/// <summary>What an operation targets: a bundle, a document, the whole matter, or a page.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<OperationScope>))]
public enum OperationScope
{
    /// <summary>
    /// Bundle is value 0 and so the default scope. Page, declared last, is 3.
    /// </summary>
    [JsonStringEnumMemberName("bundle")] Bundle,
    [JsonStringEnumMemberName("document")] Document,
    [JsonStringEnumMemberName("matter")] Matter,
    [JsonStringEnumMemberName("page")] Page,
}

/// <summary>Where an operation is in its life.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<OperationState>))]
public enum OperationState
{
    /// <summary>
    /// Applied is declared first, so default(OperationState) is Applied rather than Pending.
    /// </summary>
    [JsonStringEnumMemberName("applied")] Applied,
    [JsonStringEnumMemberName("discarded")] Discarded,
    [JsonStringEnumMemberName("pending")] Pending,
    [JsonStringEnumMemberName("undone")] Undone,
}

/// <summary>Where a name group came from.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<Origin>))]
public enum Origin
{
    /// <summary>
    /// Manual through SuggestedTerm follow alphabetical order by wire name. Requested comes after
    /// them with value 5.
    /// </summary>
    [JsonStringEnumMemberName("manual")] Manual,
    [JsonStringEnumMemberName("pattern")] Pattern,
    [JsonStringEnumMemberName("search")] Search,
    [JsonStringEnumMemberName("sourceCheck")] SourceCheck,
    [JsonStringEnumMemberName("suggestedTerm")] SuggestedTerm,
    [JsonStringEnumMemberName("requested")] Requested,
}

/// <summary>What an export writes.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<OutputKind>))]
public enum OutputKind
{
    /// <summary>
    /// There are sixteen output kinds, with AdditionsAgainstPrevious as value 0 and RemovedList as
    /// 15. Every multi-word kind is camelCase on the wire, for example FullBundle is written as
    /// "fullBundle".
    /// </summary>
    [JsonStringEnumMemberName("additionsAgainstPrevious")] AdditionsAgainstPrevious,
    [JsonStringEnumMemberName("annexSchedule")] AnnexSchedule,
    [JsonStringEnumMemberName("changeNotice")] ChangeNotice,
    [JsonStringEnumMemberName("changesOnly")] ChangesOnly,
    [JsonStringEnumMemberName("concordance")] Concordance,
    [JsonStringEnumMemberName("confidentialityLegend")] ConfidentialityLegend,
    [JsonStringEnumMemberName("correspondenceTable")] CorrespondenceTable,
    [JsonStringEnumMemberName("exhibitList")] ExhibitList,
    [JsonStringEnumMemberName("fullBundle")] FullBundle,
    [JsonStringEnumMemberName("loadFile")] LoadFile,
    [JsonStringEnumMemberName("nativeCoverPages")] NativeCoverPages,
    [JsonStringEnumMemberName("perDocumentFiles")] PerDocumentFiles,
    [JsonStringEnumMemberName("perFileSplit")] PerFileSplit,
    [JsonStringEnumMemberName("privilegeLog")] PrivilegeLog,
    [JsonStringEnumMemberName("productionLog")] ProductionLog,
    [JsonStringEnumMemberName("removedList")] RemovedList,
}

/// <summary>What the pack is for.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<PackOptionsPurpose>))]
public enum PackOptionsPurpose
{
    /// <summary>
    /// Archive is value 0 and so the default. PackOptionsPurpose.Archive and OperationKind.Archive
    /// both use the string "archive" but belong to different types.
    /// </summary>
    [JsonStringEnumMemberName("archive")] Archive,
    [JsonStringEnumMemberName("share")] Share,
}

/// <summary>Whether a page mark has been applied yet.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<PageMarkState>))]
public enum PageMarkState
{
    /// <summary>
    /// Applied is value 0, so an unset PageMarkState reads as applied, not Pending.
    /// </summary>
    [JsonStringEnumMemberName("applied")] Applied,
    [JsonStringEnumMemberName("pending")] Pending,
}

/// <summary>Page text classification.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<PageTextClass>))]
public enum PageTextClass
{
    /// <summary>
    /// Drawing is value 0 and Text is 3, so default(PageTextClass) is Drawing.
    /// </summary>
    [JsonStringEnumMemberName("drawing")] Drawing,
    [JsonStringEnumMemberName("handwriting")] Handwriting,
    [JsonStringEnumMemberName("photo")] Photo,
    [JsonStringEnumMemberName("text")] Text,
}

/// <summary>Where a page's text comes from.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<PageTextText>))]
public enum PageTextText
{
    /// <summary>
    /// None is value 0, so an unset PageTextText means no text source. Ocr is 1 and Own is 2.
    /// </summary>
    [JsonStringEnumMemberName("none")] None,
    [JsonStringEnumMemberName("ocr")] Ocr,
    [JsonStringEnumMemberName("own")] Own,
}

/// <summary>Which paper size to use, or keep each source's own.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<PaperPolicySize>))]
public enum PaperPolicySize
{
    /// <summary>
    /// A4, Legal and Letter keep their capitals on the wire, unlike every other string in these
    /// types, while AsSource is camelCase as "asSource". Their values run from 0 for A4 to 3 for
    /// AsSource.
    /// </summary>
    [JsonStringEnumMemberName("A4")] A4,
    [JsonStringEnumMemberName("Legal")] Legal,
    [JsonStringEnumMemberName("Letter")] Letter,
    [JsonStringEnumMemberName("asSource")] AsSource,
}

/// <summary>How a pattern's matches are checked.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<PatternCheck>))]
public enum PatternCheck
{
    /// <summary>
    /// None sits at value 4 rather than 0, so default(PatternCheck) is AuTfn, not None. The strings
    /// are kept as written, including the capital C in "mediCare" and "mediCareS", which are two
    /// distinct values.
    /// </summary>
    [JsonStringEnumMemberName("auTfn")] AuTfn,
    [JsonStringEnumMemberName("date")] Date,
    [JsonStringEnumMemberName("iban")] Iban,
    [JsonStringEnumMemberName("luhn")] Luhn,
    [JsonStringEnumMemberName("none")] None,
    [JsonStringEnumMemberName("ukNi")] UkNi,
    [JsonStringEnumMemberName("mediCare")] MediCare,
    [JsonStringEnumMemberName("mediCareS")] MediCareS,
    [JsonStringEnumMemberName("required")] Required,
    [JsonStringEnumMemberName("letterBounded")] LetterBounded,
}

/// <summary>Whether a pattern is an address or name finder.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<PatternKind>))]
public enum PatternKind
{
    /// <summary>
    /// Addresses and Names come first. NameGroup and Private follow with values 2 and 3.
    /// </summary>
    [JsonStringEnumMemberName("addresses")] Addresses,
    [JsonStringEnumMemberName("names")] Names,
    [JsonStringEnumMemberName("nameGroup")] NameGroup,
    [JsonStringEnumMemberName("private")] Private,
}

/// <summary>A pattern's origin: set by an administrator, built in, from a rule pack, or made by the user.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<PatternSource>))]
public enum PatternSource
{
    /// <summary>
    /// Catalogue is declared last with value 4, after the alphabetical run from Admin to User, so
    /// adding it did not renumber the earlier members.
    /// </summary>
    [JsonStringEnumMemberName("admin")] Admin,
    [JsonStringEnumMemberName("builtIn")] BuiltIn,
    [JsonStringEnumMemberName("rulePack")] RulePack,
    [JsonStringEnumMemberName("user")] User,
    [JsonStringEnumMemberName("catalogue")] Catalogue,
}
