/*
 * Defines the enumerations exchanged as JSON, each tied to a converter by an attribute on the type
 * so that a value is written as a fixed string rather than as its number. Every member has an
 * explicit number and a JsonStringEnumMemberName string. In each enum the numbers start at zero
 * and follow the ordinal order of those strings, so adding a member in that pattern renumbers the
 * ones after it. The enums share no state and need no call order. The JSON strings are what the
 * other side sees, while the numbers matter only inside .NET, for default values, and for any
 * integer that reaches the reader.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// JsonStringEnumConverter&lt;T&gt; writes the attribute string, so PdfFont.Helvetica becomes
/// "helvetica". In its parameterless form it also accepts a bare integer on read, so 2 reads as
/// Times. An unknown string such as "arial" makes deserialization throw JsonException.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<PdfFont>))]
public enum PdfFont
{
    [JsonStringEnumMemberName("courier")]
    Courier = 0,
    [JsonStringEnumMemberName("helvetica")]
    Helvetica = 1,
    [JsonStringEnumMemberName("times")]
    Times = 2,
}

[JsonConverter(typeof(JsonStringEnumConverter<PreparationState>))]
public enum PreparationState
{
    [JsonStringEnumMemberName("failed")]
    Failed = 0,
    [JsonStringEnumMemberName("needsPassword")]
    NeedsPassword = 1,
    [JsonStringEnumMemberName("queued")]
    Queued = 2,
    [JsonStringEnumMemberName("ready")]
    Ready = 3,
    [JsonStringEnumMemberName("running")]
    Running = 4,
}

[JsonConverter(typeof(JsonStringEnumConverter<PreparationStep>))]
public enum PreparationStep
{
    [JsonStringEnumMemberName("assemble")]
    Assemble = 0,
    [JsonStringEnumMemberName("convert")]
    Convert = 1,
    [JsonStringEnumMemberName("preview")]
    Preview = 2,
    [JsonStringEnumMemberName("read")]
    Read = 3,
    [JsonStringEnumMemberName("redact")]
    Redact = 4,
    [JsonStringEnumMemberName("search")]
    Search = 5,
    [JsonStringEnumMemberName("stamp")]
    Stamp = 6,
}

/// <summary>
/// Renaming a C# member here leaves its JSON unchanged, because the attribute string is what is
/// written. Changing the attribute string changes the wire value, and a reader still sending the
/// old string gets JsonException.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<PrepareFailureReason>))]
public enum PrepareFailureReason
{
    [JsonStringEnumMemberName("corrupt")]
    Corrupt = 0,
    [JsonStringEnumMemberName("downloadFailed")]
    DownloadFailed = 1,
    [JsonStringEnumMemberName("noAccess")]
    NoAccess = 2,
    [JsonStringEnumMemberName("redactUnsafe")]
    RedactUnsafe = 3,
    [JsonStringEnumMemberName("timeout")]
    Timeout = 4,
    [JsonStringEnumMemberName("unsupported")]
    Unsupported = 5,
    [JsonStringEnumMemberName("verifyFailed")]
    VerifyFailed = 6,
    [JsonStringEnumMemberName("workerCrashed")]
    WorkerCrashed = 7,
    [JsonStringEnumMemberName("workerUnavailable")]
    WorkerUnavailable = 8,
}

[JsonConverter(typeof(JsonStringEnumConverter<PreviousDecision>))]
public enum PreviousDecision
{
    [JsonStringEnumMemberName("applied")]
    Applied = 0,
    [JsonStringEnumMemberName("discarded")]
    Discarded = 1,
}

[JsonConverter(typeof(JsonStringEnumConverter<RecipientRole>))]
public enum RecipientRole
{
    [JsonStringEnumMemberName("client")]
    Client = 0,
    [JsonStringEnumMemberName("colleague")]
    Colleague = 1,
    [JsonStringEnumMemberName("counsel")]
    Counsel = 2,
    /// <summary>
    /// The string "court" is also used by RequiredDetail.Court. Strings only need to be unique
    /// within one enum, because each type's converter resolves them against its own members.
    /// </summary>
    [JsonStringEnumMemberName("court")]
    Court = 3,
    [JsonStringEnumMemberName("party")]
    Party = 4,
    [JsonStringEnumMemberName("public")]
    Public = 5,
}

[JsonConverter(typeof(JsonStringEnumConverter<RemovalKind>))]
public enum RemovalKind
{
    [JsonStringEnumMemberName("gap")]
    Gap = 0,
    [JsonStringEnumMemberName("listed")]
    Listed = 1,
    [JsonStringEnumMemberName("slipSheet")]
    SlipSheet = 2,
    [JsonStringEnumMemberName("strikeOut")]
    StrikeOut = 3,
}

[JsonConverter(typeof(JsonStringEnumConverter<RemovalReason>))]
public enum RemovalReason
{
    /// <summary>
    /// ByDirection holds 0, so an unset RemovalReason serializes as "byDirection".
    /// </summary>
    [JsonStringEnumMemberName("byDirection")]
    ByDirection = 0,
    [JsonStringEnumMemberName("superseded")]
    Superseded = 1,
    [JsonStringEnumMemberName("withdrawn")]
    Withdrawn = 2,
}

[JsonConverter(typeof(JsonStringEnumConverter<RequiredDetail>))]
public enum RequiredDetail
{
    [JsonStringEnumMemberName("bundleTitle")]
    BundleTitle = 0,
    [JsonStringEnumMemberName("caseTitle")]
    CaseTitle = 1,
    [JsonStringEnumMemberName("claimNumber")]
    ClaimNumber = 2,
    [JsonStringEnumMemberName("court")]
    Court = 3,
    [JsonStringEnumMemberName("hearing")]
    Hearing = 4,
    [JsonStringEnumMemberName("parties")]
    Parties = 5,
    [JsonStringEnumMemberName("preparedBy")]
    PreparedBy = 6,
}

[JsonConverter(typeof(JsonStringEnumConverter<RevisionKind>))]
public enum RevisionKind
{
    [JsonStringEnumMemberName("continueSeries")]
    ContinueSeries = 0,
    [JsonStringEnumMemberName("newSeries")]
    NewSeries = 1,
}

[JsonConverter(typeof(JsonStringEnumConverter<RulePackRedactionBoxLabel>))]
public enum RulePackRedactionBoxLabel
{
    /// <summary>
    /// Here None holds 0, so an unset label means no label. TextLayerPolicy below gives its None a
    /// different number.
    /// </summary>
    [JsonStringEnumMemberName("none")]
    None = 0,
    [JsonStringEnumMemberName("reasonCode")]
    ReasonCode = 1,
}

[JsonConverter(typeof(JsonStringEnumConverter<RulePackSource>))]
public enum RulePackSource
{
    [JsonStringEnumMemberName("admin")]
    Admin = 0,
    [JsonStringEnumMemberName("builtIn")]
    BuiltIn = 1,
    [JsonStringEnumMemberName("user")]
    User = 2,
}

[JsonConverter(typeof(JsonStringEnumConverter<SampleBundleProblemKind>))]
public enum SampleBundleProblemKind
{
    [JsonStringEnumMemberName("linkTarget")]
    LinkTarget = 0,
    [JsonStringEnumMemberName("templateToken")]
    TemplateToken = 1,
}

[JsonConverter(typeof(JsonStringEnumConverter<SettingSource>))]
public enum SettingSource
{
    /// <summary>
    /// Default holds 0, so an unset SettingSource serializes as "default".
    /// </summary>
    [JsonStringEnumMemberName("default")]
    Default = 0,
    [JsonStringEnumMemberName("library")]
    Library = 1,
    [JsonStringEnumMemberName("machinePolicy")]
    MachinePolicy = 2,
    [JsonStringEnumMemberName("override")]
    Override = 3,
    /// <summary>
    /// User is 4 and UserPolicy is 5 only because "user" sorts directly before "userPolicy". The
    /// numbers carry no ranking of their own.
    /// </summary>
    [JsonStringEnumMemberName("user")]
    User = 4,
    [JsonStringEnumMemberName("userPolicy")]
    UserPolicy = 5,
}

[JsonConverter(typeof(JsonStringEnumConverter<SettingsDiagnosticKey>))]
public enum SettingsDiagnosticKey
{
    [JsonStringEnumMemberName("defaultUnavailable")]
    DefaultUnavailable = 0,
    [JsonStringEnumMemberName("imanageServerNotHttps")]
    ImanageServerNotHttps = 1,
    [JsonStringEnumMemberName("intakeFileTypesUnknown")]
    IntakeFileTypesUnknown = 2,
    [JsonStringEnumMemberName("invalidPolicy")]
    InvalidPolicy = 3,
    [JsonStringEnumMemberName("partialPolicy")]
    PartialPolicy = 4,
}

[JsonConverter(typeof(JsonStringEnumConverter<SettingsLibraryHistoryRequestLoad>))]
public enum SettingsLibraryHistoryRequestLoad
{
    /// <summary>
    /// "open" also appears in SourceCheckTrigger. Each enum's converter maps the string only to its
    /// own member, so the two do not clash.
    /// </summary>
    [JsonStringEnumMemberName("open")]
    Open = 0,
    [JsonStringEnumMemberName("replace")]
    Replace = 1,
}

[JsonConverter(typeof(JsonStringEnumConverter<SourceChangeKind>))]
public enum SourceChangeKind
{
    [JsonStringEnumMemberName("moved")]
    Moved = 0,
    [JsonStringEnumMemberName("newDocument")]
    NewDocument = 1,
    [JsonStringEnumMemberName("newVersion")]
    NewVersion = 2,
}

[JsonConverter(typeof(JsonStringEnumConverter<SourceCheckTrigger>))]
public enum SourceCheckTrigger
{
    [JsonStringEnumMemberName("open")]
    Open = 0,
    [JsonStringEnumMemberName("request")]
    Request = 1,
}

[JsonConverter(typeof(JsonStringEnumConverter<SourcesPickRequestFrom>))]
public enum SourcesPickRequestFrom
{
    [JsonStringEnumMemberName("dms")]
    Dms = 0,
    [JsonStringEnumMemberName("dmsFolder")]
    DmsFolder = 1,
    [JsonStringEnumMemberName("files")]
    Files = 2,
    [JsonStringEnumMemberName("folder")]
    Folder = 3,
}

[JsonConverter(typeof(JsonStringEnumConverter<StampDefinitionAlignment>))]
public enum StampDefinitionAlignment
{
    [JsonStringEnumMemberName("center")]
    Center = 0,
    [JsonStringEnumMemberName("left")]
    Left = 1,
    [JsonStringEnumMemberName("right")]
    Right = 2,
}

[JsonConverter(typeof(JsonStringEnumConverter<StampDefinitionAppliesTo>))]
public enum StampDefinitionAppliesTo
{
    [JsonStringEnumMemberName("everyPage")]
    EveryPage = 0,
    [JsonStringEnumMemberName("firstPageOfDocument")]
    FirstPageOfDocument = 1,
}

[JsonConverter(typeof(JsonStringEnumConverter<StampDefinitionWhenCoveringContent>))]
public enum StampDefinitionWhenCoveringContent
{
    [JsonStringEnumMemberName("shrinkPage")]
    ShrinkPage = 0,
    [JsonStringEnumMemberName("warn")]
    Warn = 1,
}

[JsonConverter(typeof(JsonStringEnumConverter<SuggestionCategory>))]
public enum SuggestionCategory
{
    [JsonStringEnumMemberName("address")]
    Address = 0,
    [JsonStringEnumMemberName("person")]
    Person = 1,
}

[JsonConverter(typeof(JsonStringEnumConverter<SupportSaveLogsRequestVia>))]
public enum SupportSaveLogsRequestVia
{
    [JsonStringEnumMemberName("email")]
    Email = 0,
    [JsonStringEnumMemberName("zip")]
    Zip = 1,
}

[JsonConverter(typeof(JsonStringEnumConverter<SuppressionReason>))]
public enum SuppressionReason
{
    [JsonStringEnumMemberName("alreadySuggested")]
    AlreadySuggested = 0,
    [JsonStringEnumMemberName("businessIdentifier")]
    BusinessIdentifier = 1,
    [JsonStringEnumMemberName("citation")]
    Citation = 2,
    [JsonStringEnumMemberName("judicialTitle")]
    JudicialTitle = 3,
    [JsonStringEnumMemberName("letterhead")]
    Letterhead = 4,
    [JsonStringEnumMemberName("signatureBlock")]
    SignatureBlock = 5,
}

[JsonConverter(typeof(JsonStringEnumConverter<TemplateSettingsIndexStruckOut>))]
public enum TemplateSettingsIndexStruckOut
{
    [JsonStringEnumMemberName("lineThrough")]
    LineThrough = 0,
    [JsonStringEnumMemberName("note")]
    Note = 1,
}

/// <summary>
/// This enum uses JsonLiteralEnumConverter instead of JsonStringEnumConverter. Its attribute
/// strings are literal text rather than identifiers: " to " including both spaces, a hyphen, and an
/// en dash. Any change to those characters, even to the spaces, changes the JSON value.
/// </summary>
[JsonConverter(typeof(JsonLiteralEnumConverter<TemplateSettingsLabelsPageRangeSeparator>))]
public enum TemplateSettingsLabelsPageRangeSeparator
{
    [JsonStringEnumMemberName(" to ")]
    To = 0,
    [JsonStringEnumMemberName("-")]
    U002D = 1,
    /// <summary>
    /// The en dash and the hyphen look alike but are different characters, so each must be kept
    /// exactly as it stands here.
    /// </summary>
    [JsonStringEnumMemberName("–")]
    U2013 = 2,
}

[JsonConverter(typeof(JsonStringEnumConverter<TextLayerNotSearchableReason>))]
public enum TextLayerNotSearchableReason
{
    [JsonStringEnumMemberName("handwriting")]
    Handwriting = 0,
    [JsonStringEnumMemberName("lowConfidence")]
    LowConfidence = 1,
    [JsonStringEnumMemberName("ocrFailed")]
    OcrFailed = 2,
    [JsonStringEnumMemberName("photo")]
    Photo = 3,
    [JsonStringEnumMemberName("withheld")]
    Withheld = 4,
}

[JsonConverter(typeof(JsonStringEnumConverter<TextLayerPolicy>))]
public enum TextLayerPolicy
{
    [JsonStringEnumMemberName("embed")]
    Embed = 0,
    [JsonStringEnumMemberName("loadFile")]
    LoadFile = 1,
    /// <summary>
    /// None holds 2, not 0, so default(TextLayerPolicy) is Embed. An unset value therefore means
    /// "embed", not "none".
    /// </summary>
    [JsonStringEnumMemberName("none")]
    None = 2,
}

[JsonConverter(typeof(JsonStringEnumConverter<UpdateChannel>))]
public enum UpdateChannel
{
    /// <summary>
    /// Alpha holds 0, so an UpdateChannel that was never assigned serializes as "alpha".
    /// </summary>
    [JsonStringEnumMemberName("alpha")]
    Alpha = 0,
    [JsonStringEnumMemberName("beta")]
    Beta = 1,
    [JsonStringEnumMemberName("dev")]
    Dev = 2,
    [JsonStringEnumMemberName("lts")]
    Lts = 3,
    [JsonStringEnumMemberName("win")]
    Win = 4,
}

[JsonConverter(typeof(JsonStringEnumConverter<ValidationIssueSeverity>))]
public enum ValidationIssueSeverity
{
    /// <summary>
    /// Error holds 0, so a severity left at its default reads as an error rather than as a warning.
    /// </summary>
    [JsonStringEnumMemberName("error")]
    Error = 0,
    [JsonStringEnumMemberName("warning")]
    Warning = 1,
}

[JsonConverter(typeof(JsonStringEnumConverter<VerificationDocumentStatus>))]
public enum VerificationDocumentStatus
{
    /// <summary>
    /// CheckByEye holds 0, so an unset document status is "checkByEye", neither passed nor failed.
    /// </summary>
    [JsonStringEnumMemberName("checkByEye")]
    CheckByEye = 0,
    [JsonStringEnumMemberName("failed")]
    Failed = 1,
    [JsonStringEnumMemberName("passed")]
    Passed = 2,
}

[JsonConverter(typeof(JsonStringEnumConverter<VerificationStatus>))]
public enum VerificationStatus
{
    /// <summary>
    /// Failed holds 0, so default(VerificationStatus) is "failed", not "off" or "planned". Code
    /// that creates a status without assigning it reports a failure.
    /// </summary>
    [JsonStringEnumMemberName("failed")]
    Failed = 0,
    [JsonStringEnumMemberName("off")]
    Off = 1,
    [JsonStringEnumMemberName("passed")]
    Passed = 2,
    [JsonStringEnumMemberName("planned")]
    Planned = 3,
}

[JsonConverter(typeof(JsonStringEnumConverter<VerificationWarningReasonKey>))]
public enum VerificationWarningReasonKey
{
    /// <summary>
    /// ImproperRedaction holds 0 and is the default for this key. Both strings are written exactly
    /// as shown in the attributes.
    /// </summary>
    [JsonStringEnumMemberName("improperRedaction")]
    ImproperRedaction = 0,
    [JsonStringEnumMemberName("improperUnchecked")]
    ImproperUnchecked = 1,
}
