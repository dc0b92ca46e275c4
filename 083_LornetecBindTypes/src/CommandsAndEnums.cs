/*
 * Shared vocabulary of the Bind types library: string identifiers for commands, events, queries
 * and state, plus the enums that travel as JSON strings. Each enum is tagged with the generic
 * `JsonStringEnumConverter`, and each member carries `JsonStringEnumMemberName`, so the wire text
 * comes from that attribute rather than from the member name or a naming policy. With its default
 * settings that converter also accepts integers on read, which ties the wire format to declaration
 * order. The constant classes hold only `const string` fields, and C# copies those into dependent
 * assemblies at compile time, so changing a value needs those assemblies rebuilt.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Unlike the other enums here, the wire names match the member names exactly ("AdminPatterns",
/// "AdminRulePacks") instead of being camelCase, so a camelCase value from a peer will not match.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<AdminCollectionPolicy>))] public enum AdminCollectionPolicy { [JsonStringEnumMemberName("AdminPatterns")]AdminPatterns, [JsonStringEnumMemberName("AdminRulePacks")]AdminRulePacks }

/// <summary>
/// Members are in alphabetical order of their wire names, so their numbers are DuplicateTier = 0 up
/// to TooFewTiers = 4. Inserting a member in the middle renumbers every later one, which matters
/// wherever integers are accepted.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<AudienceListProblem>))] public enum AudienceListProblem { [JsonStringEnumMemberName("duplicateTier")]DuplicateTier, [JsonStringEnumMemberName("noDefaultPreset")]NoDefaultPreset, [JsonStringEnumMemberName("presetHidesNobody")]PresetHidesNobody, [JsonStringEnumMemberName("presetUnknownTier")]PresetUnknownTier, [JsonStringEnumMemberName("tooFewTiers")]TooFewTiers }

/// <summary>
/// The default value, 0, is PerDocument, so an unset field of this type serialises as "perDocument"
/// rather than being omitted or read as unspecified.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<AuditExportForm>))] public enum AuditExportForm { [JsonStringEnumMemberName("perDocument")]PerDocument, [JsonStringEnumMemberName("single")]Single, [JsonStringEnumMemberName("volumes")]Volumes }

/// <summary>
/// None is declared last, so it is 3, and `default(AuditExportWatermark)` is Confidential, not
/// None. An uninitialised field therefore writes "confidential".
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<AuditExportWatermark>))] public enum AuditExportWatermark { [JsonStringEnumMemberName("confidential")]Confidential, [JsonStringEnumMemberName("custom")]Custom, [JsonStringEnumMemberName("draft")]Draft, [JsonStringEnumMemberName("none")]None }

/// <summary>
/// There are six statuses. The pairs AppliedSince/UndoneSince and Undone/UndoneSince differ only by
/// suffix, so the exact camelCase wire string matters when matching.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<AuditRedactionStatus>))] public enum AuditRedactionStatus { [JsonStringEnumMemberName("appliedSince")]AppliedSince, [JsonStringEnumMemberName("discarded")]Discarded, [JsonStringEnumMemberName("inOutput")]InOutput, [JsonStringEnumMemberName("setNotApplied")]SetNotApplied, [JsonStringEnumMemberName("undone")]Undone, [JsonStringEnumMemberName("undoneSince")]UndoneSince }

/// <summary>
/// There are eight sections, numbered 0 (Exports) to 7 (Verification) in alphabetical order. The
/// wire names such as "textLayer" are camelCase forms of the members.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<AuditSection>))] public enum AuditSection { [JsonStringEnumMemberName("exports")]Exports, [JsonStringEnumMemberName("history")]History, [JsonStringEnumMemberName("manifest")]Manifest, [JsonStringEnumMemberName("numbering")]Numbering, [JsonStringEnumMemberName("redactions")]Redactions, [JsonStringEnumMemberName("sources")]Sources, [JsonStringEnumMemberName("textLayer")]TextLayer, [JsonStringEnumMemberName("verification")]Verification }

/// <summary>
/// Dotted identifiers of the form area.action. The part before the dot groups them, as in "window."
/// and "job.".
/// </summary>
public static class BindCommands
{
  public const string WindowClose = "window.close";
  public const string WindowCloseReceived = "window.closeReceived";
  public const string WindowMinimize = "window.minimize";
  public const string WindowToggleMaximize = "window.toggleMaximize";
  public const string WindowRequestClose = "window.requestClose";
  public const string JobCancel = "job.cancel";
  public const string OpCloseBatch = "op.closeBatch";
}

/// <summary>
/// Event names use the same area.action pattern. Several share an area prefix with `BindCommands`
/// or `BindQueries` (job, window, update, licence), but the strings themselves are distinct from
/// those.
/// </summary>
public static class BindEvents
{
  public const string MatterChanged = "matter.changed";
  public const string JobProgress = "job.progress";
  public const string JobCompleted = "job.completed";
  public const string JobFailed = "job.failed";
  public const string PrepareChanged = "prepare.changed";
  public const string ThumbnailsChanged = "thumbnails.changed";
  public const string PeopleChanged = "people.changed";
  public const string EngineSettled = "engine.settled";
  public const string WindowCloseRequested = "window.closeRequested";
  public const string WindowStateChanged = "window.stateChanged";
  public const string WindowFilesDropped = "window.filesDropped";
  public const string WindowFilesDragging = "window.filesDragging";
  public const string UpdateChanged = "update.changed";
  public const string LicenceChanged = "licence.changed";
}

/// <summary>
/// Query names, grouped by the area before the dot. Many come in pairs where one name ends in
/// "Preview" and the other does not, such as MatterPackPreview/MatterPack and
/// FinalisePreview/FinaliseCommit. Every value is a distinct literal, so a lookup by string finds
/// at most one constant here.
/// </summary>
public static class BindQueries
{
  public const string MatterOpen = "matter.open";
  public const string MatterCreate = "matter.create";
  public const string MatterCreateFrom = "matter.createFrom";
  public const string MatterSetName = "matter.setName";
  public const string MatterSave = "matter.save";
  public const string MatterSaveAs = "matter.saveAs";
  public const string MatterClose = "matter.close";
  public const string MatterDrafts = "matter.drafts";
  public const string MatterRecent = "matter.recent";
  public const string MatterSetPlace = "matter.setPlace";
  public const string MatterPin = "matter.pin";
  public const string MatterRemoveRecent = "matter.removeRecent";
  public const string MatterReveal = "matter.reveal";
  public const string MatterPickLocation = "matter.pickLocation";
  public const string MatterPackPreview = "matter.packPreview";
  public const string MatterPack = "matter.pack";
  public const string MatterDeletePreview = "matter.deletePreview";
  public const string MatterDelete = "matter.delete";
  public const string OpSubmit = "op.submit";
  public const string OpTransition = "op.transition";
  public const string OpBulk = "op.bulk";
  public const string OpUndo = "op.undo";
  public const string OpRedo = "op.redo";
  public const string OpCanApply = "op.canApply";
  public const string HistoryList = "history.list";
  public const string AuditGet = "audit.get";
  public const string AuditSaveReport = "audit.saveReport";
  public const string LibraryList = "library.list";
  public const string LibraryDocument = "library.document";
  public const string DocumentUnlock = "document.unlock";
  public const string SourcesList = "sources.list";
  public const string SourcesCheck = "sources.check";
  public const string SourcesChanges = "sources.changes";
  public const string SourcesPick = "sources.pick";
  public const string SourcesPreview = "sources.preview";
  public const string SourcesAdd = "sources.add";
  public const string BundleList = "bundle.list";
  public const string BundleTree = "bundle.tree";
  public const string BundleNumberingPreview = "bundle.numberingPreview";
  public const string BundleValidate = "bundle.validate";
  public const string BundleCompare = "bundle.compare";
  public const string BundleDetails = "bundle.details";
  public const string BundleCheckDetails = "bundle.checkDetails";
  public const string RulePackSwitchPreview = "rulePack.switchPreview";
  public const string RulePackCustomisePreview = "rulePack.customisePreview";
  public const string BundleFrontMatterPreview = "bundle.frontMatterPreview";
  public const string RulePacksList = "rulePacks.list";
  public const string RulePacksPickCover = "rulePacks.pickCover";
  public const string RulePacksAttachCover = "rulePacks.attachCover";
  public const string RulePacksFrontMatterPreview = "rulePacks.frontMatterPreview";
  public const string RulePacksPolicyExamples = "rulePacks.policyExamples";
  public const string RulePacksSamplePreview = "rulePacks.samplePreview";
  public const string RulePacksDuplicate = "rulePacks.duplicate";
  public const string RulePacksCreate = "rulePacks.create";
  public const string RulePacksNeutralBase = "rulePacks.neutralBase";
  public const string RulePacksSave = "rulePacks.save";
  public const string RulePacksDelete = "rulePacks.delete";
  public const string SettingsGet = "settings.get";
  public const string SettingsSet = "settings.set";
  public const string SettingsReset = "settings.reset";
  public const string SettingsSyncLibrary = "settings.syncLibrary";
  public const string SettingsLibraryHistory = "settings.libraryHistory";
  public const string SettingsPublishLibrary = "settings.publishLibrary";
  public const string SettingsEffective = "settings.effective";
  public const string TelemetryGet = "telemetry.get";
  public const string TelemetrySet = "telemetry.set";
  public const string TermsGet = "terms.get";
  public const string TermsAccept = "terms.accept";
  public const string TelemetryTrackFromPage = "telemetry.trackFromPage";
  public const string TelemetryPageError = "telemetry.pageError";
  public const string SupportStatus = "support.status";
  public const string SupportSetDetailedLogging = "support.setDetailedLogging";
  public const string SupportSaveLogs = "support.saveLogs";
  public const string DmsStatus = "dms.status";
  public const string DmsSignIn = "dms.signIn";
  public const string DmsSignOut = "dms.signOut";
  public const string DmsSetServer = "dms.setServer";
  public const string UpdateStatus = "update.status";
  public const string UpdateRestart = "update.restart";
  public const string UpdateCheck = "update.check";
  public const string LicenceStatus = "licence.status";
  public const string LicenceActivate = "licence.activate";
  public const string LicenceDeactivate = "licence.deactivate";
  public const string ShellOpenExternal = "shell.openExternal";
  public const string AudienceListsDelete = "audienceLists.delete";
  public const string PageText = "page.text";
  public const string PageMarks = "page.marks";
  public const string PageThumbnails = "page.thumbnails";
  public const string RedactionPatterns = "redaction.patterns";
  public const string PatternsDefaults = "patterns.defaults";
  public const string NumberingStylesSave = "numberingStyles.save";
  public const string NumberingStylesDelete = "numberingStyles.delete";
  public const string PatternsDelete = "patterns.delete";
  public const string PatternsSave = "patterns.save";
  public const string MatterTermsList = "matterTerms.list";
  public const string PeopleList = "people.list";
  public const string RedactionFind = "redaction.find";
  public const string RedactionSearch = "redaction.search";
  public const string RedactionHits = "redaction.hits";
  public const string RedactionGroups = "redaction.groups";
  public const string RedactionTrail = "redaction.trail";
  public const string RedactionUndoDecision = "redaction.undoDecision";
  public const string RedactionSets = "redaction.sets";
  public const string RedactionAudiences = "redaction.audiences";
  public const string RedactionReasonCodes = "redaction.reasonCodes";
  public const string DocumentMarks = "document.marks";
  public const string GeneratePreview = "generate.preview";
  public const string FinalisePreview = "finalise.preview";
  public const string FinaliseCommit = "finalise.commit";
  public const string RevisionStartPreview = "revision.startPreview";
  public const string RevisionDiscardPreview = "revision.discardPreview";
  public const string ExportPreview = "export.preview";
  public const string ExportRun = "export.run";
  public const string ContentOpen = "content.open";
  public const string JobRetry = "job.retry";
  public const string PrepareRetry = "prepare.retry";
  public const string HostInfo = "host.info";
  public const string HostPickOutputLocation = "host.pickOutputLocation";
}

/// <summary>
/// Setting keys serialise as camelCase ("defaultPackId" and so on). The underlying numbers run
/// alphabetically from AllowCustomiseInMatter = 0 to SuggestionsEnabled = 8.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<BindSettingKey>))] public enum BindSettingKey { [JsonStringEnumMemberName("allowCustomiseInMatter")]AllowCustomiseInMatter, [JsonStringEnumMemberName("allowRegex")]AllowRegex, [JsonStringEnumMemberName("allowUpdateInMatter")]AllowUpdateInMatter, [JsonStringEnumMemberName("allowUserDefined")]AllowUserDefined, [JsonStringEnumMemberName("alwaysOnPatternIds")]AlwaysOnPatternIds, [JsonStringEnumMemberName("defaultNumberingStyleId")]DefaultNumberingStyleId, [JsonStringEnumMemberName("defaultOnPatternIds")]DefaultOnPatternIds, [JsonStringEnumMemberName("defaultPackId")]DefaultPackId, [JsonStringEnumMemberName("suggestionsEnabled")]SuggestionsEnabled }

/// <summary>
/// The default value is IdTaken (0), so an unset key reads as "idTaken" rather than as an absent
/// value.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<BindSettingsErrorItemKey>))] public enum BindSettingsErrorItemKey { [JsonStringEnumMemberName("idTaken")]IdTaken, [JsonStringEnumMemberName("nameTaken")]NameTaken, [JsonStringEnumMemberName("unreadable")]Unreadable }

/// <summary>
/// The four kinds are named in the plural ("audienceLists", "rulePacks"), matching the camelCase
/// attribute values rather than the singular.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<BindSettingsErrorItemKind>))] public enum BindSettingsErrorItemKind { [JsonStringEnumMemberName("audienceLists")]AudienceLists, [JsonStringEnumMemberName("numberingStyles")]NumberingStyles, [JsonStringEnumMemberName("patterns")]Patterns, [JsonStringEnumMemberName("rulePacks")]RulePacks }

/// <summary>
/// State identifiers, again dotted strings. "jobs.active" uses the plural area, unlike the "job."
/// prefix in the command and event names.
/// </summary>
public static class BindState
{
  public const string Session = "session";
  public const string JobsActive = "jobs.active";
}

/// <summary>
/// Two lock reasons. Finalised also appears in `BundleState`, but the two enums are separate types
/// with independent numbering.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<BundleDetailsViewLocked>))] public enum BundleDetailsViewLocked { [JsonStringEnumMemberName("finalised")]Finalised, [JsonStringEnumMemberName("readOnlyMatter")]ReadOnlyMatter }

/// <summary>
/// Entry is 0, so a default-initialised row kind is Entry, not Section.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<BundleRowKind>))] public enum BundleRowKind { [JsonStringEnumMemberName("entry")]Entry, [JsonStringEnumMemberName("section")]Section }

/// <summary>
/// Archived is declared first, so `default(BundleState)` is Archived (0), not Draft (1). An
/// uninitialised state field writes "archived".
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<BundleState>))] public enum BundleState { [JsonStringEnumMemberName("archived")]Archived, [JsonStringEnumMemberName("draft")]Draft, [JsonStringEnumMemberName("finalised")]Finalised, [JsonStringEnumMemberName("revising")]Revising }

/// <summary>
/// The case fields serialise as "caseTitle", "claimNumber", "court" and "parties", in alphabetical
/// order numbered 0 to 3.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<CaseField>))] public enum CaseField { [JsonStringEnumMemberName("caseTitle")]CaseTitle, [JsonStringEnumMemberName("claimNumber")]ClaimNumber, [JsonStringEnumMemberName("court")]Court, [JsonStringEnumMemberName("parties")]Parties }

/// <summary>
/// Anywhere is 0 and is the default. End and EndOfSection are distinguished only by their full wire
/// strings "end" and "endOfSection".
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<ChangePolicyAdditions>))] public enum ChangePolicyAdditions { [JsonStringEnumMemberName("anywhere")]Anywhere, [JsonStringEnumMemberName("end")]End, [JsonStringEnumMemberName("endOfSection")]EndOfSection }

/// <summary>
/// Continue is 0, and its wire name is the lower-case "continue", which is the C# keyword spelt in
/// lower case; the member itself keeps the capital.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<ChangePolicyContinuations>))] public enum ChangePolicyContinuations { [JsonStringEnumMemberName("continue")]Continue, [JsonStringEnumMemberName("newSeriesOnly")]NewSeriesOnly, [JsonStringEnumMemberName("supplementSeries")]SupplementSeries }

/// <summary>
/// There are two numbering modes: IdentifierSeries is 0 and PageNumbers is 1.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<ChangePolicyNumbering>))] public enum ChangePolicyNumbering { [JsonStringEnumMemberName("identifierSeries")]IdentifierSeries, [JsonStringEnumMemberName("pageNumbers")]PageNumbers }

/// <summary>
/// Bundle is 0, so an unset scope means whole-bundle numbering by default.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<ChangePolicyNumberingScope>))] public enum ChangePolicyNumberingScope { [JsonStringEnumMemberName("bundle")]Bundle, [JsonStringEnumMemberName("section")]Section }

/// <summary>
/// AfterFrontMatter is 0, the default; FirstPage is 1.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<ChangePolicyNumberingStart>))] public enum ChangePolicyNumberingStart { [JsonStringEnumMemberName("afterFrontMatter")]AfterFrontMatter, [JsonStringEnumMemberName("firstPage")]FirstPage }

/// <summary>
/// Fourteen output options, numbered 0 (AdditionsAgainstPrevious) to 13 (RemovedList). Being a
/// plain enum rather than a flags enum, each value names exactly one option, so a set of them needs
/// a collection.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<ChangePolicyOutput>))] public enum ChangePolicyOutput { [JsonStringEnumMemberName("additionsAgainstPrevious")]AdditionsAgainstPrevious, [JsonStringEnumMemberName("annexSchedule")]AnnexSchedule, [JsonStringEnumMemberName("changeNotice")]ChangeNotice, [JsonStringEnumMemberName("changesOnly")]ChangesOnly, [JsonStringEnumMemberName("confidentialityLegend")]ConfidentialityLegend, [JsonStringEnumMemberName("correspondenceTable")]CorrespondenceTable, [JsonStringEnumMemberName("exhibitList")]ExhibitList, [JsonStringEnumMemberName("loadFile")]LoadFile, [JsonStringEnumMemberName("nativeCoverPages")]NativeCoverPages, [JsonStringEnumMemberName("perDocumentFiles")]PerDocumentFiles, [JsonStringEnumMemberName("perFileSplit")]PerFileSplit, [JsonStringEnumMemberName("privilegeLog")]PrivilegeLog, [JsonStringEnumMemberName("productionLog")]ProductionLog, [JsonStringEnumMemberName("removedList")]RemovedList }
