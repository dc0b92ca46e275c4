/*
 * Declares the string-valued enumerations that the Lornetec.Bind types read and write as JSON.
 * Each one uses System.Text.Json's generic string enum converter, so values travel as fixed
 * strings rather than numbers. Every member has an explicit wire name, and the converter uses that
 * name both when writing and when matching text on read, so a C# identifier can be renamed without
 * changing the JSON. No member has an explicit number, so members count up from zero in
 * declaration order, and in every enum here that order is the ordinal sort of the wire names.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// The converter sits on the type, so every property or collection element of this type uses it
/// unless a property-level attribute or a converter in the serializer options takes precedence. The
/// zero member is Forbidden, so default(ChangePolicyRemovals) and any unset field of this type
/// serialize as "forbidden".
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<ChangePolicyRemovals>))]
public enum ChangePolicyRemovals
{
    /// <summary>
    /// The wire string comes from this attribute and not from a naming policy, so "forbidden" is
    /// written and matched exactly as given here.
    /// </summary>
    [JsonStringEnumMemberName("forbidden")]
    Forbidden,
    [JsonStringEnumMemberName("gap")]
    Gap,
    [JsonStringEnumMemberName("listed")]
    Listed,
    /// <summary>
    /// SlipSheet has the value 3 and StrikeOut the value 4, because "slipSheet" sorts before
    /// "strikeOut" ('l' comes before 't').
    /// </summary>
    [JsonStringEnumMemberName("slipSheet")]
    SlipSheet,
    [JsonStringEnumMemberName("strikeOut")]
    StrikeOut
}

/// <summary>
/// Forbidden is 0 and VersionSuffix is 3, so an unset replacement policy serializes as "forbidden".
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<ChangePolicyReplacement>))]
public enum ChangePolicyReplacement
{
    [JsonStringEnumMemberName("forbidden")]
    Forbidden,
    [JsonStringEnumMemberName("sameNumberOverlay")]
    SameNumberOverlay,
    [JsonStringEnumMemberName("supersedeByNewFiling")]
    SupersedeByNewFiling,
    [JsonStringEnumMemberName("versionSuffix")]
    VersionSuffix
}

/// <summary>
/// Bottom is 0 and Top is 1, so the default edge is Bottom.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<ChangePolicyReservedZoneEdge>))]
public enum ChangePolicyReservedZoneEdge
{
    [JsonStringEnumMemberName("bottom")]
    Bottom,
    [JsonStringEnumMemberName("top")]
    Top
}

/// <summary>
/// Letters is 0 and Numbers is 1, so an unset value reads as Letters.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<ChangePolicySectionNumbers>))]
public enum ChangePolicySectionNumbers
{
    [JsonStringEnumMemberName("letters")]
    Letters,
    [JsonStringEnumMemberName("numbers")]
    Numbers
}

/// <summary>
/// None has the value 2, not 0. The default separator is Dot, so an uninitialised field writes
/// "dot" rather than "none".
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<ChangePolicySectionSeparator>))]
public enum ChangePolicySectionSeparator
{
    [JsonStringEnumMemberName("dot")]
    Dot,
    [JsonStringEnumMemberName("hyphen")]
    Hyphen,
    [JsonStringEnumMemberName("none")]
    None,
    [JsonStringEnumMemberName("slash")]
    Slash
}

/// <summary>
/// The eight members run from BundleTitle (0) to PreparedBy (7), with Custom at 4.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<CoverFieldUseField>))]
public enum CoverFieldUseField
{
    [JsonStringEnumMemberName("bundleTitle")]
    BundleTitle,
    [JsonStringEnumMemberName("caseNumber")]
    CaseNumber,
    [JsonStringEnumMemberName("caseTitle")]
    CaseTitle,
    [JsonStringEnumMemberName("court")]
    Court,
    [JsonStringEnumMemberName("custom")]
    Custom,
    [JsonStringEnumMemberName("hearing")]
    Hearing,
    [JsonStringEnumMemberName("parties")]
    Parties,
    [JsonStringEnumMemberName("preparedBy")]
    PreparedBy
}

/// <summary>
/// The nine members run from Address (0) to Term (8). Inserting a new name such as "link" would
/// raise Name, Pattern, Phone, Selection and Term by one.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<DecisionGroupType>))]
public enum DecisionGroupType
{
    [JsonStringEnumMemberName("address")]
    Address,
    [JsonStringEnumMemberName("box")]
    Box,
    [JsonStringEnumMemberName("date")]
    Date,
    [JsonStringEnumMemberName("email")]
    Email,
    [JsonStringEnumMemberName("name")]
    Name,
    [JsonStringEnumMemberName("pattern")]
    Pattern,
    [JsonStringEnumMemberName("phone")]
    Phone,
    [JsonStringEnumMemberName("selection")]
    Selection,
    [JsonStringEnumMemberName("term")]
    Term
}

/// <summary>
/// An unrecognised string, such as a misspelt key, makes the converter throw JsonException instead
/// of mapping the text to one of these four members.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<DetailsProblemKey>))]
public enum DetailsProblemKey
{
    [JsonStringEnumMemberName("continuesAfterUnparsed")]
    ContinuesAfterUnparsed,
    [JsonStringEnumMemberName("required")]
    Required,
    [JsonStringEnumMemberName("startInvalid")]
    StartInvalid,
    [JsonStringEnumMemberName("startReused")]
    StartReused
}

/// <summary>
/// The wire names are all lowercase, so "imanage" differs from the identifier Imanage only in case.
/// Writing always emits the lowercase form given here.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<DmsSystem>))]
public enum DmsSystem
{
    [JsonStringEnumMemberName("imanage")]
    Imanage,
    [JsonStringEnumMemberName("netdocuments")]
    Netdocuments,
    [JsonStringEnumMemberName("sharepoint")]
    Sharepoint
}

/// <summary>
/// Here the wire name equals the identifier, and each member's value equals its digit; for example,
/// S2 is 2. Numeric comparison of stages therefore follows the digits, but only as long as this
/// order is kept.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<DocumentPreparationStage>))]
public enum DocumentPreparationStage
{
    [JsonStringEnumMemberName("S0")]
    S0,
    [JsonStringEnumMemberName("S1")]
    S1,
    [JsonStringEnumMemberName("S2")]
    S2,
    [JsonStringEnumMemberName("S3")]
    S3
}

/// <summary>
/// EmbeddedObject is 0, LowOcr is 1 and OcrFailed is 2. The default is EmbeddedObject.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<DocumentPreparationWarning>))]
public enum DocumentPreparationWarning
{
    [JsonStringEnumMemberName("embeddedObject")]
    EmbeddedObject,
    [JsonStringEnumMemberName("lowOcr")]
    LowOcr,
    [JsonStringEnumMemberName("ocrFailed")]
    OcrFailed
}

/// <summary>
/// The seventeen keys run from AdminPatterns (0) to UserOnPatternIds (16).
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<EffectiveSettingKey>))]
public enum EffectiveSettingKey
{
    /// <summary>
    /// "AdminPatterns" and "AdminRulePacks" are written with a leading capital while the other keys
    /// begin lowercase. They come first because uppercase letters sort before lowercase in ordinal
    /// order.
    /// </summary>
    [JsonStringEnumMemberName("AdminPatterns")]
    AdminPatterns,
    [JsonStringEnumMemberName("AdminRulePacks")]
    AdminRulePacks,
    [JsonStringEnumMemberName("allowCustomiseInMatter")]
    AllowCustomiseInMatter,
    [JsonStringEnumMemberName("allowRegex")]
    AllowRegex,
    [JsonStringEnumMemberName("allowUpdateInMatter")]
    AllowUpdateInMatter,
    [JsonStringEnumMemberName("allowUserDefined")]
    AllowUserDefined,
    /// <summary>
    /// "alwaysOnPatternIds" follows "allowUserDefined" because, after the shared "al", 'l' sorts
    /// before 'w'.
    /// </summary>
    [JsonStringEnumMemberName("alwaysOnPatternIds")]
    AlwaysOnPatternIds,
    [JsonStringEnumMemberName("defaultNumberingStyleId")]
    DefaultNumberingStyleId,
    [JsonStringEnumMemberName("defaultOnPatternIds")]
    DefaultOnPatternIds,
    [JsonStringEnumMemberName("defaultPackId")]
    DefaultPackId,
    [JsonStringEnumMemberName("imanageServerUrl")]
    ImanageServerUrl,
    [JsonStringEnumMemberName("intakeFileTypes")]
    IntakeFileTypes,
    [JsonStringEnumMemberName("intakeIncludeSubfolders")]
    IntakeIncludeSubfolders,
    [JsonStringEnumMemberName("redactListWidth")]
    RedactListWidth,
    [JsonStringEnumMemberName("suggestionsEnabled")]
    SuggestionsEnabled,
    /// <summary>
    /// UserOffPatternIds (15) precedes UserOnPatternIds (16) because 'f' sorts before 'n'.
    /// </summary>
    [JsonStringEnumMemberName("userOffPatternIds")]
    UserOffPatternIds,
    [JsonStringEnumMemberName("userOnPatternIds")]
    UserOnPatternIds
}

/// <summary>
/// Flag is 0, List is 1 and Text is 2.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<EffectiveSettingKind>))]
public enum EffectiveSettingKind
{
    [JsonStringEnumMemberName("flag")]
    Flag,
    [JsonStringEnumMemberName("list")]
    List,
    [JsonStringEnumMemberName("text")]
    Text
}

/// <summary>
/// The zero member is Excluded, so an unset EntryState field reads and serializes as "excluded",
/// not "included".
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<EntryState>))]
public enum EntryState
{
    [JsonStringEnumMemberName("excluded")]
    Excluded,
    [JsonStringEnumMemberName("included")]
    Included,
    [JsonStringEnumMemberName("placeholder")]
    Placeholder,
    [JsonStringEnumMemberName("removed")]
    Removed
}

/// <summary>
/// The eighteen kinds run from AdditionsAgainstPrevious (0) to RemovedList (17).
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<ExportFileKind>))]
public enum ExportFileKind
{
    [JsonStringEnumMemberName("additionsAgainstPrevious")]
    AdditionsAgainstPrevious,
    [JsonStringEnumMemberName("annexSchedule")]
    AnnexSchedule,
    [JsonStringEnumMemberName("audit")]
    Audit,
    /// <summary>
    /// "changeNotice" precedes "changesOnly" because uppercase 'N' sorts before lowercase 's'. This
    /// gives ChangeNotice the value 3 and ChangesOnly the value 4.
    /// </summary>
    [JsonStringEnumMemberName("changeNotice")]
    ChangeNotice,
    [JsonStringEnumMemberName("changesOnly")]
    ChangesOnly,
    [JsonStringEnumMemberName("concordance")]
    Concordance,
    [JsonStringEnumMemberName("confidentialityLegend")]
    ConfidentialityLegend,
    [JsonStringEnumMemberName("correspondenceTable")]
    CorrespondenceTable,
    [JsonStringEnumMemberName("exhibitList")]
    ExhibitList,
    [JsonStringEnumMemberName("fullBundle")]
    FullBundle,
    [JsonStringEnumMemberName("loadFile")]
    LoadFile,
    [JsonStringEnumMemberName("manifest")]
    Manifest,
    [JsonStringEnumMemberName("nativeCoverPages")]
    NativeCoverPages,
    [JsonStringEnumMemberName("perDocumentFiles")]
    PerDocumentFiles,
    [JsonStringEnumMemberName("perFileSplit")]
    PerFileSplit,
    [JsonStringEnumMemberName("privilegeLog")]
    PrivilegeLog,
    [JsonStringEnumMemberName("productionLog")]
    ProductionLog,
    [JsonStringEnumMemberName("removedList")]
    RemovedList
}

/// <summary>
/// Pages is 0 and Size is 1, so an unset limit means Pages.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<ExportFormVolumesLimit>))]
public enum ExportFormVolumesLimit
{
    [JsonStringEnumMemberName("pages")]
    Pages,
    [JsonStringEnumMemberName("size")]
    Size
}

/// <summary>
/// Uploading is 0 and Writing is 1, because 'u' sorts before 'w'.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<ExportPhase>))]
public enum ExportPhase
{
    [JsonStringEnumMemberName("uploading")]
    Uploading,
    [JsonStringEnumMemberName("writing")]
    Writing
}

/// <summary>
/// The name is used as it stands. FileNamePattern is 0 and Manifest is 1.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<ExportPreviewBlockedParamsDto5Where>))]
public enum ExportPreviewBlockedParamsDto5Where
{
    [JsonStringEnumMemberName("fileNamePattern")]
    FileNamePattern,
    [JsonStringEnumMemberName("manifest")]
    Manifest
}

/// <summary>
/// DestinationExists is 0, NoRecipients is 1 and RedactedSinceFinal is 2.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<ExportPreviewWarningKey>))]
public enum ExportPreviewWarningKey
{
    [JsonStringEnumMemberName("destinationExists")]
    DestinationExists,
    [JsonStringEnumMemberName("noRecipients")]
    NoRecipients,
    [JsonStringEnumMemberName("redactedSinceFinal")]
    RedactedSinceFinal
}

/// <summary>
/// Other has the value 3 and sits between Image and Pdf, so it is not the default. The default is
/// Email.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<FileType>))]
public enum FileType
{
    [JsonStringEnumMemberName("email")]
    Email,
    [JsonStringEnumMemberName("excel")]
    Excel,
    [JsonStringEnumMemberName("image")]
    Image,
    [JsonStringEnumMemberName("other")]
    Other,
    [JsonStringEnumMemberName("pdf")]
    Pdf,
    [JsonStringEnumMemberName("powerpoint")]
    Powerpoint,
    [JsonStringEnumMemberName("word")]
    Word
}

/// <summary>
/// The five kinds run from AuditReport (0) to Pack (4).
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<HistoryEntryRecordRecordKind>))]
public enum HistoryEntryRecordRecordKind
{
    [JsonStringEnumMemberName("auditReport")]
    AuditReport,
    [JsonStringEnumMemberName("deleteBundle")]
    DeleteBundle,
    [JsonStringEnumMemberName("export")]
    Export,
    [JsonStringEnumMemberName("finalise")]
    Finalise,
    [JsonStringEnumMemberName("pack")]
    Pack
}

/// <summary>
/// Complete is 0 and Stopped is 1, so an unset status reads as "complete".
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<HistoryEntryRecordStatus>))]
public enum HistoryEntryRecordStatus
{
    [JsonStringEnumMemberName("complete")]
    Complete,
    [JsonStringEnumMemberName("stopped")]
    Stopped
}

/// <summary>
/// Changes is 0, Records is 1 and UndoneAndDiscarded is 2.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<HistoryKind>))]
public enum HistoryKind
{
    [JsonStringEnumMemberName("changes")]
    Changes,
    [JsonStringEnumMemberName("records")]
    Records,
    [JsonStringEnumMemberName("undoneAndDiscarded")]
    UndoneAndDiscarded
}

/// <summary>
/// BundleAndMatter is 0 and is the default scope, and Matter is 3.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<HistoryQueryScope>))]
public enum HistoryQueryScope
{
    [JsonStringEnumMemberName("bundleAndMatter")]
    BundleAndMatter,
    [JsonStringEnumMemberName("document")]
    Document,
    [JsonStringEnumMemberName("entry")]
    Entry,
    [JsonStringEnumMemberName("matter")]
    Matter
}

/// <summary>
/// All is 0, so an unset show setting serializes as "all".
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<HistoryQueryShow>))]
public enum HistoryQueryShow
{
    [JsonStringEnumMemberName("all")]
    All,
    [JsonStringEnumMemberName("undoneAndDiscarded")]
    UndoneAndDiscarded
}

/// <summary>
/// Effect is 0, Redo is 1, Reversal is 2 and Undo is 3.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<HistoryRecordTxKind>))]
public enum HistoryRecordTxKind
{
    [JsonStringEnumMemberName("effect")]
    Effect,
    [JsonStringEnumMemberName("redo")]
    Redo,
    [JsonStringEnumMemberName("reversal")]
    Reversal,
    [JsonStringEnumMemberName("undo")]
    Undo
}

/// <summary>
/// The eight transitions run from Amended (0) to Withdrawn (7). A numeric comparison follows the
/// alphabet, so Applied (1) is less than Staged (5).
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<HistoryTransition>))]
public enum HistoryTransition
{
    [JsonStringEnumMemberName("amended")]
    Amended,
    [JsonStringEnumMemberName("applied")]
    Applied,
    [JsonStringEnumMemberName("discarded")]
    Discarded,
    [JsonStringEnumMemberName("reconsidered")]
    Reconsidered,
    [JsonStringEnumMemberName("redone")]
    Redone,
    [JsonStringEnumMemberName("staged")]
    Staged,
    [JsonStringEnumMemberName("undone")]
    Undone,
    [JsonStringEnumMemberName("withdrawn")]
    Withdrawn
}

/// <summary>
/// Discards is 0 and Narrows is 1.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<HitNotForResult>))]
public enum HitNotForResult
{
    [JsonStringEnumMemberName("discards")]
    Discards,
    [JsonStringEnumMemberName("narrows")]
    Narrows
}

/// <summary>
/// Body is 0, Footer is 1 and Header is 2, so an unset position reads as Body.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<HitPosition>))]
public enum HitPosition
{
    [JsonStringEnumMemberName("body")]
    Body,
    [JsonStringEnumMemberName("footer")]
    Footer,
    [JsonStringEnumMemberName("header")]
    Header
}

/// <summary>
/// Confidence is 0 and is the default sort.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<HitsQuerySort>))]
public enum HitsQuerySort
{
    [JsonStringEnumMemberName("confidence")]
    Confidence,
    [JsonStringEnumMemberName("document")]
    Document,
    [JsonStringEnumMemberName("term")]
    Term
}

/// <summary>
/// The five kinds run from Annex (0) to Exhibit (4), with Bates at 2.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<IdentifierSeriesKind>))]
public enum IdentifierSeriesKind
{
    [JsonStringEnumMemberName("annex")]
    Annex,
    [JsonStringEnumMemberName("appendixPage")]
    AppendixPage,
    [JsonStringEnumMemberName("bates")]
    Bates,
    [JsonStringEnumMemberName("documentId")]
    DocumentId,
    [JsonStringEnumMemberName("exhibit")]
    Exhibit
}

/// <summary>
/// Bundle is 0, Matter is 1, Party is 2 and Submission is 3.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<IdentifierSeriesScope>))]
public enum IdentifierSeriesScope
{
    [JsonStringEnumMemberName("bundle")]
    Bundle,
    [JsonStringEnumMemberName("matter")]
    Matter,
    [JsonStringEnumMemberName("party")]
    Party,
    [JsonStringEnumMemberName("submission")]
    Submission
}

/// <summary>
/// Allowed is 0, so an unset value serializes as "allowed".
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<IdentifierSeriesSubIdentifiers>))]
public enum IdentifierSeriesSubIdentifiers
{
    [JsonStringEnumMemberName("allowed")]
    Allowed,
    [JsonStringEnumMemberName("forbidden")]
    Forbidden
}

/// <summary>
/// Active is 0 and Withdrawn is 3.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<IdentifierStatus>))]
public enum IdentifierStatus
{
    [JsonStringEnumMemberName("active")]
    Active,
    [JsonStringEnumMemberName("lateFiled")]
    LateFiled,
    [JsonStringEnumMemberName("notAdmitted")]
    NotAdmitted,
    [JsonStringEnumMemberName("withdrawn")]
    Withdrawn
}

/// <summary>
/// The seven columns run from Date (0) to Title (6), with Pages at 4 and Tab at 5.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<IndexColumn>))]
public enum IndexColumn
{
    [JsonStringEnumMemberName("date")]
    Date,
    [JsonStringEnumMemberName("identifier")]
    Identifier,
    [JsonStringEnumMemberName("mainPage")]
    MainPage,
    [JsonStringEnumMemberName("note")]
    Note,
    [JsonStringEnumMemberName("pages")]
    Pages,
    [JsonStringEnumMemberName("tab")]
    Tab,
    [JsonStringEnumMemberName("title")]
    Title
}

/// <summary>
/// The six formats run from Dotted (0) to UsNumeric (5). The default is Dotted, not Iso.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<IndexDateFormat>))]
public enum IndexDateFormat
{
    [JsonStringEnumMemberName("dotted")]
    Dotted,
    [JsonStringEnumMemberName("iso")]
    Iso,
    [JsonStringEnumMemberName("long")]
    Long,
    [JsonStringEnumMemberName("numeric")]
    Numeric,
    [JsonStringEnumMemberName("usLong")]
    UsLong,
    [JsonStringEnumMemberName("usNumeric")]
    UsNumeric
}

/// <summary>
/// The nineteen keys run from Corrupt (0) to WrongPassword (18). Because the converter is built
/// with its default options, a JSON number is also accepted on read and mapped by value, so 18
/// reads as WrongPassword.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<JobErrorKey>))]
public enum JobErrorKey
{
    [JsonStringEnumMemberName("corrupt")]
    Corrupt,
    [JsonStringEnumMemberName("destinationFailed")]
    DestinationFailed,
    [JsonStringEnumMemberName("diskFull")]
    DiskFull,
    [JsonStringEnumMemberName("downloadFailed")]
    DownloadFailed,
    [JsonStringEnumMemberName("exportChanged")]
    ExportChanged,
    [JsonStringEnumMemberName("internal")]
    Internal,
    [JsonStringEnumMemberName("modelUnavailable")]
    ModelUnavailable,
    [JsonStringEnumMemberName("needsPassword")]
    NeedsPassword,
    [JsonStringEnumMemberName("noAccess")]
    NoAccess,
    [JsonStringEnumMemberName("noMailClient")]
    NoMailClient,
    [JsonStringEnumMemberName("redactUnsafe")]
    RedactUnsafe,
    [JsonStringEnumMemberName("signInRequired")]
    SignInRequired,
    [JsonStringEnumMemberName("sourceUnreachable")]
    SourceUnreachable,
    [JsonStringEnumMemberName("timeout")]
    Timeout,
    [JsonStringEnumMemberName("unsupported")]
    Unsupported,
    [JsonStringEnumMemberName("verifyFailed")]
    VerifyFailed,
    [JsonStringEnumMemberName("workerCrashed")]
    WorkerCrashed,
    [JsonStringEnumMemberName("workerUnavailable")]
    WorkerUnavailable,
    [JsonStringEnumMemberName("wrongPassword")]
    WrongPassword
}

/// <summary>
/// The twelve kinds run from AuditReport (0) to Unlock (11). "preparation" precedes
/// "prepareDocument" because, after the shared "prepar", 'a' sorts before 'e'.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<JobKind>))]
public enum JobKind
{
    [JsonStringEnumMemberName("auditReport")]
    AuditReport,
    [JsonStringEnumMemberName("embed")]
    Embed,
    [JsonStringEnumMemberName("export")]
    Export,
    [JsonStringEnumMemberName("finalise")]
    Finalise,
    [JsonStringEnumMemberName("find")]
    Find,
    [JsonStringEnumMemberName("generate")]
    Generate,
    [JsonStringEnumMemberName("intake")]
    Intake,
    [JsonStringEnumMemberName("pack")]
    Pack,
    [JsonStringEnumMemberName("preparation")]
    Preparation,
    [JsonStringEnumMemberName("prepareDocument")]
    PrepareDocument,
    [JsonStringEnumMemberName("sourceCheck")]
    SourceCheck,
    [JsonStringEnumMemberName("unlock")]
    Unlock
}

/// <summary>
/// Cancelled is 0, so default(JobState) is Cancelled, and Queued (3) and Running (4) come last.
/// Adding "paused" between "failed" and "queued" would move Queued to 4 and Running to 5, changing
/// the meaning of any number stored or read for these states.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<JobState>))]
public enum JobState
{
    [JsonStringEnumMemberName("cancelled")]
    Cancelled,
    [JsonStringEnumMemberName("completed")]
    Completed,
    [JsonStringEnumMemberName("failed")]
    Failed,
    [JsonStringEnumMemberName("queued")]
    Queued,
    [JsonStringEnumMemberName("running")]
    Running
}
