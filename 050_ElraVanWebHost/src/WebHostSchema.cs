/*
 * Declares the web host's JSON contract as interfaces of get/set properties. Each property is
 * mapped by a Newtonsoft.Json JsonProperty attribute to a fixed key, and that key string, not the
 * C# name, is what gets serialized. Every property uses NullValueHandling.Ignore, so a null
 * reference or an empty nullable is left out, while non-nullable bool, double and enum members are
 * always written, even when false or 0. The types nest: a next-step category holds output and
 * config items, which hold selection items and visibility conditions, persisted viewer values hold
 * tag selections, and a region holds rectangles. ISettingsApi alone declares methods instead of
 * data.
 */
namespace ElraVan.WebHost {

using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// These keys contain dots, but Json.NET treats each one as a single literal property name, not a
/// nested path, so "logs.export" is one key. The four object-typed members declare no shape, so any
/// JSON value fits them.
/// </summary>
public interface ILogViewerSchemaCommands {
  [JsonProperty("app.ready", NullValueHandling=NullValueHandling.Ignore)]
  object AppReady {
    get;
    set;
  }

  [JsonProperty("logs.export", NullValueHandling=NullValueHandling.Ignore)]
  object LogsExport {
    get;
    set;
  }

  [JsonProperty("logs.openFolder", NullValueHandling=NullValueHandling.Ignore)]
  object LogsOpenFolder {
    get;
    set;
  }

  [JsonProperty("logs.refresh", NullValueHandling=NullValueHandling.Ignore)]
  object LogsRefresh {
    get;
    set;
  }

  /// <summary>
  /// This is a non-nullable bool, so it is never omitted: an instance that leaves it unset still
  /// sends false.
  /// </summary>
  [JsonProperty("logs.setTailingPaused", NullValueHandling=NullValueHandling.Ignore)]
  bool LogsSetTailingPaused {
    get;
    set;
  }

  /// <summary>
  /// The file name is sent as a string and is left out when null.
  /// </summary>
  [JsonProperty("logs.switchFile", NullValueHandling=NullValueHandling.Ignore)]
  string LogsSwitchFile {
    get;
    set;
  }

}

/// <summary>
/// Both members are reference types, and either one left null is omitted, so an instance can carry
/// a single event on its own.
/// </summary>
public interface ILogViewerSchemaEvents {
  [JsonProperty("logs.content", NullValueHandling=NullValueHandling.Ignore)]
  ILogContentEvent LogsContent {
    get;
    set;
  }

  [JsonProperty("logs.error", NullValueHandling=NullValueHandling.Ignore)]
  ILogErrorEvent LogsError {
    get;
    set;
  }

}

public interface ILogViewerSchemaState {
  [JsonProperty("logs.availableFiles", NullValueHandling=NullValueHandling.Ignore)]
  List<ILogFileInfo> LogsAvailableFiles {
    get;
    set;
  }

  [JsonProperty("logs.currentFile", NullValueHandling=NullValueHandling.Ignore)]
  string LogsCurrentFile {
    get;
    set;
  }

  /// <summary>
  /// Unlike LogsCurrentFile, this is always written, because a plain bool is never null.
  /// </summary>
  [JsonProperty("logs.tailingPaused", NullValueHandling=NullValueHandling.Ignore)]
  bool LogsTailingPaused {
    get;
    set;
  }

}

/// <summary>
/// PageIndex is a non-nullable double, so it is always written (0 when unset) and a fractional JSON
/// number is accepted. Point is typed object and has no declared shape.
/// </summary>
public interface IMark {
  [JsonProperty("pageIndex", NullValueHandling=NullValueHandling.Ignore)]
  double PageIndex {
    get;
    set;
  }

  [JsonProperty("point", NullValueHandling=NullValueHandling.Ignore)]
  object Point {
    get;
    set;
  }

}

/// <summary>
/// The same INextStepOutputConfigItem type serves two levels: this category's ConfigItems and the
/// ConfigItems of each entry in Outputs.
/// </summary>
public interface INextStepCategory {
  [JsonProperty("actionLabel", NullValueHandling=NullValueHandling.Ignore)]
  string ActionLabel {
    get;
    set;
  }

  [JsonProperty("configItems", NullValueHandling=NullValueHandling.Ignore)]
  List<INextStepOutputConfigItem> ConfigItems {
    get;
    set;
  }

  /// <summary>
  /// DefaultZipped, IsIntegration and IsMultipleSelect are plain bools, so each of them is written
  /// even when false.
  /// </summary>
  [JsonProperty("defaultZipped", NullValueHandling=NullValueHandling.Ignore)]
  bool DefaultZipped {
    get;
    set;
  }

  /// <summary>
  /// Icon is a non-nullable enum, so it is never omitted, and an unset value serializes as the
  /// enum's zero value.
  /// </summary>
  [JsonProperty("icon", NullValueHandling=NullValueHandling.Ignore)]
  ENextStepCategoryIcon Icon {
    get;
    set;
  }

  [JsonProperty("id", NullValueHandling=NullValueHandling.Ignore)]
  string Id {
    get;
    set;
  }

  [JsonProperty("infoLink", NullValueHandling=NullValueHandling.Ignore)]
  string InfoLink {
    get;
    set;
  }

  [JsonProperty("isIntegration", NullValueHandling=NullValueHandling.Ignore)]
  bool IsIntegration {
    get;
    set;
  }

  [JsonProperty("isMultipleSelect", NullValueHandling=NullValueHandling.Ignore)]
  bool IsMultipleSelect {
    get;
    set;
  }

  [JsonProperty("label", NullValueHandling=NullValueHandling.Ignore)]
  string Label {
    get;
    set;
  }

  [JsonProperty("outputs", NullValueHandling=NullValueHandling.Ignore)]
  List<INextStepOutputItem> Outputs {
    get;
    set;
  }

  [JsonProperty("ribbonLabel", NullValueHandling=NullValueHandling.Ignore)]
  string RibbonLabel {
    get;
    set;
  }

  [JsonProperty("subLabel", NullValueHandling=NullValueHandling.Ignore)]
  string SubLabel {
    get;
    set;
  }

}

/// <summary>
/// Group is non-nullable and always written. The two lists and the three strings are dropped when
/// null.
/// </summary>
public interface INextStepOutputConfigItem {
  [JsonProperty("defaultValue", NullValueHandling=NullValueHandling.Ignore)]
  string DefaultValue {
    get;
    set;
  }

  [JsonProperty("group", NullValueHandling=NullValueHandling.Ignore)]
  ENextStepOutputGroup Group {
    get;
    set;
  }

  [JsonProperty("id", NullValueHandling=NullValueHandling.Ignore)]
  string Id {
    get;
    set;
  }

  [JsonProperty("infoLabel", NullValueHandling=NullValueHandling.Ignore)]
  string InfoLabel {
    get;
    set;
  }

  [JsonProperty("label", NullValueHandling=NullValueHandling.Ignore)]
  string Label {
    get;
    set;
  }

  /// <summary>
  /// Each selection item pairs a display Label with a Value. DefaultValue is a separate string, and
  /// nothing here requires it to equal one of these values.
  /// </summary>
  [JsonProperty("selectItems", NullValueHandling=NullValueHandling.Ignore)]
  List<INextStepSelectionItem> SelectItems {
    get;
    set;
  }

  /// <summary>
  /// Because this is a list, an item can carry several conditions.
  /// </summary>
  [JsonProperty("visibilityConditions", NullValueHandling=NullValueHandling.Ignore)]
  List<INextStepVisibilityCondition> VisibilityConditions {
    get;
    set;
  }

}

/// <summary>
/// DefaultSelected and Disabled are bool?, so null is a third state that is left out entirely,
/// distinct from an explicit false.
/// </summary>
public interface INextStepOutputItem {
  /// <summary>
  /// Nothing in this type requires DefaultExtension to appear in AvailableFileExtensions.
  /// </summary>
  [JsonProperty("availableFileExtensions", NullValueHandling=NullValueHandling.Ignore)]
  List<ENextStepOutputExtension> AvailableFileExtensions {
    get;
    set;
  }

  [JsonProperty("configItems", NullValueHandling=NullValueHandling.Ignore)]
  List<INextStepOutputConfigItem> ConfigItems {
    get;
    set;
  }

  [JsonProperty("defaultExtension", NullValueHandling=NullValueHandling.Ignore)]
  ENextStepOutputExtension DefaultExtension {
    get;
    set;
  }

  [JsonProperty("defaultFileName", NullValueHandling=NullValueHandling.Ignore)]
  string DefaultFileName {
    get;
    set;
  }

  [JsonProperty("defaultSelected", NullValueHandling=NullValueHandling.Ignore)]
  bool? DefaultSelected {
    get;
    set;
  }

  [JsonProperty("disabled", NullValueHandling=NullValueHandling.Ignore)]
  bool? Disabled {
    get;
    set;
  }

  [JsonProperty("disabledMessage", NullValueHandling=NullValueHandling.Ignore)]
  string DisabledMessage {
    get;
    set;
  }

  [JsonProperty("group", NullValueHandling=NullValueHandling.Ignore)]
  ENextStepOutputGroup Group {
    get;
    set;
  }

  [JsonProperty("id", NullValueHandling=NullValueHandling.Ignore)]
  string Id {
    get;
    set;
  }

  [JsonProperty("label", NullValueHandling=NullValueHandling.Ignore)]
  string Label {
    get;
    set;
  }

  /// <summary>
  /// As a double? this is omitted when null and accepts fractional numbers; no whole-number or
  /// positive limit is enforced here.
  /// </summary>
  [JsonProperty("maxFileNameLength", NullValueHandling=NullValueHandling.Ignore)]
  double? MaxFileNameLength {
    get;
    set;
  }

}

public interface INextStepSelectionItem {
  [JsonProperty("label", NullValueHandling=NullValueHandling.Ignore)]
  string Label {
    get;
    set;
  }

  [JsonProperty("value", NullValueHandling=NullValueHandling.Ignore)]
  string Value {
    get;
    set;
  }

}

/// <summary>
/// ItemId is a plain string, and nothing in these types checks that it matches the Id of an
/// existing item. Kind is a non-nullable enum and is always written.
/// </summary>
public interface INextStepVisibilityCondition {
  [JsonProperty("itemId", NullValueHandling=NullValueHandling.Ignore)]
  string ItemId {
    get;
    set;
  }

  [JsonProperty("itemValue", NullValueHandling=NullValueHandling.Ignore)]
  string ItemValue {
    get;
    set;
  }

  [JsonProperty("kind", NullValueHandling=NullValueHandling.Ignore)]
  ENextStepVisibilityConditionKind Kind {
    get;
    set;
  }

}

/// <summary>
/// BuiltIn and ExclusiveWithinFamily are nullable and vanish when null, while Family, a
/// non-nullable enum, is always written.
/// </summary>
public interface IOperationTag {
  [JsonProperty("builtIn", NullValueHandling=NullValueHandling.Ignore)]
  bool? BuiltIn {
    get;
    set;
  }

  [JsonProperty("color", NullValueHandling=NullValueHandling.Ignore)]
  string Color {
    get;
    set;
  }

  [JsonProperty("contexts", NullValueHandling=NullValueHandling.Ignore)]
  List<EOperationTagContexts> Contexts {
    get;
    set;
  }

  [JsonProperty("exclusiveWithinFamily", NullValueHandling=NullValueHandling.Ignore)]
  bool? ExclusiveWithinFamily {
    get;
    set;
  }

  [JsonProperty("family", NullValueHandling=NullValueHandling.Ignore)]
  ETagFamily Family {
    get;
    set;
  }

  [JsonProperty("id", NullValueHandling=NullValueHandling.Ignore)]
  string Id {
    get;
    set;
  }

  /// <summary>
  /// The display text comes in pairs: Label with TranslationKey, and Tooltip with
  /// TooltipTranslationKey. Each member is an independent string that is dropped when null.
  /// </summary>
  [JsonProperty("label", NullValueHandling=NullValueHandling.Ignore)]
  string Label {
    get;
    set;
  }

  [JsonProperty("shortcut", NullValueHandling=NullValueHandling.Ignore)]
  string Shortcut {
    get;
    set;
  }

  [JsonProperty("tooltip", NullValueHandling=NullValueHandling.Ignore)]
  string Tooltip {
    get;
    set;
  }

  [JsonProperty("tooltipTranslationKey", NullValueHandling=NullValueHandling.Ignore)]
  string TooltipTranslationKey {
    get;
    set;
  }

  [JsonProperty("translationKey", NullValueHandling=NullValueHandling.Ignore)]
  string TranslationKey {
    get;
    set;
  }

}

/// <summary>
/// Every member here is nullable or a reference type, so an instance with nothing set serializes to
/// an empty object, {}.
/// </summary>
public interface IPersistedViewerValues {
  [JsonProperty("comparisonSummaryTopPanelExpanded", NullValueHandling=NullValueHandling.Ignore)]
  bool? ComparisonSummaryTopPanelExpanded {
    get;
    set;
  }

  [JsonProperty("filterOperationsToCurrentSheetOrPage", NullValueHandling=NullValueHandling.Ignore)]
  bool? FilterOperationsToCurrentSheetOrPage {
    get;
    set;
  }

  /// <summary>
  /// These four members are nested string lists. The type fixes neither the length nor the meaning
  /// of the inner lists, so writers and readers must agree on that layout.
  /// </summary>
  [JsonProperty("newFeatureBadges", NullValueHandling=NullValueHandling.Ignore)]
  List<List<string>> NewFeatureBadges {
    get;
    set;
  }

  [JsonProperty("nextStepConfigValues", NullValueHandling=NullValueHandling.Ignore)]
  List<List<string>> NextStepConfigValues {
    get;
    set;
  }

  [JsonProperty("nextStepOptionFileExtensions", NullValueHandling=NullValueHandling.Ignore)]
  List<List<string>> NextStepOptionFileExtensions {
    get;
    set;
  }

  [JsonProperty("nextStepOptionSelections", NullValueHandling=NullValueHandling.Ignore)]
  List<List<string>> NextStepOptionSelections {
    get;
    set;
  }

  [JsonProperty("openedSidePanel", NullValueHandling=NullValueHandling.Ignore)]
  ESidePanel? OpenedSidePanel {
    get;
    set;
  }

  [JsonProperty("sidePanelPosition", NullValueHandling=NullValueHandling.Ignore)]
  EHand? SidePanelPosition {
    get;
    set;
  }

  /// <summary>
  /// Width is a double? with no range enforced here, and it is left out when null.
  /// </summary>
  [JsonProperty("sidePanelWidth", NullValueHandling=NullValueHandling.Ignore)]
  double? SidePanelWidth {
    get;
    set;
  }

  [JsonProperty("tagSelections", NullValueHandling=NullValueHandling.Ignore)]
  IPersistedViewerValuesTagSelections TagSelections {
    get;
    set;
  }

}

/// <summary>
/// Hidden and required ids are kept in separate lists, and nothing here stops one id from appearing
/// in both.
/// </summary>
public interface IPersistedViewerValuesTagSelections {
  [JsonProperty("hiddenTagIds", NullValueHandling=NullValueHandling.Ignore)]
  List<string> HiddenTagIds {
    get;
    set;
  }

  [JsonProperty("requiredTagIds", NullValueHandling=NullValueHandling.Ignore)]
  List<string> RequiredTagIds {
    get;
    set;
  }

}

/// <summary>
/// Stores the four edges rather than a size. The width is derived as Right − Left, so Left 10 and
/// Right 40 give 30. All four edges are plain doubles and always written, and no ordering between
/// opposite edges is enforced.
/// </summary>
public interface IRectangle {
  [JsonProperty("bottom", NullValueHandling=NullValueHandling.Ignore)]
  double Bottom {
    get;
    set;
  }

  [JsonProperty("left", NullValueHandling=NullValueHandling.Ignore)]
  double Left {
    get;
    set;
  }

  [JsonProperty("right", NullValueHandling=NullValueHandling.Ignore)]
  double Right {
    get;
    set;
  }

  [JsonProperty("top", NullValueHandling=NullValueHandling.Ignore)]
  double Top {
    get;
    set;
  }

}

/// <summary>
/// Holds a size only, with no position; both values are always written.
/// </summary>
public interface IRectangleDimensions {
  [JsonProperty("height", NullValueHandling=NullValueHandling.Ignore)]
  double Height {
    get;
    set;
  }

  [JsonProperty("width", NullValueHandling=NullValueHandling.Ignore)]
  double Width {
    get;
    set;
  }

}

/// <summary>
/// PageIndex is always written, while ParagraphIndex is nullable and omitted when null. Paths is a
/// list of object, so its elements have no declared shape, whereas Rectangles uses IRectangle.
/// </summary>
public interface IRegion {
  [JsonProperty("pageIndex", NullValueHandling=NullValueHandling.Ignore)]
  double PageIndex {
    get;
    set;
  }

  [JsonProperty("paragraphIndex", NullValueHandling=NullValueHandling.Ignore)]
  double? ParagraphIndex {
    get;
    set;
  }

  [JsonProperty("paths", NullValueHandling=NullValueHandling.Ignore)]
  List<object> Paths {
    get;
    set;
  }

  [JsonProperty("rectangles", NullValueHandling=NullValueHandling.Ignore)]
  List<IRectangle> Rectangles {
    get;
    set;
  }

}

/// <summary>
/// All three options are nullable, so an unset one is omitted rather than sent as any option value.
/// </summary>
public interface IRepeatedCharactersConfig {
  [JsonProperty("dashes", NullValueHandling=NullValueHandling.Ignore)]
  EVisualizationOption? Dashes {
    get;
    set;
  }

  [JsonProperty("dots", NullValueHandling=NullValueHandling.Ignore)]
  EVisualizationOption? Dots {
    get;
    set;
  }

  [JsonProperty("underscores", NullValueHandling=NullValueHandling.Ignore)]
  EVisualizationOption? Underscores {
    get;
    set;
  }

}

/// <summary>
/// Carries no JSON attributes: Mount receives an ISettingsConfig and Unmount takes nothing.
/// </summary>
public interface ISettingsApi {
  void Mount(ISettingsConfig config);

  void Unmount();

}

/// <summary>
/// Locale is a string and is left out when null.
/// </summary>
public interface ISettingsConfig {
  [JsonProperty("locale", NullValueHandling=NullValueHandling.Ignore)]
  string Locale {
    get;
    set;
  }

}

/// <summary>
/// LastCheckedUtc is stored as text, not as a date type, so its format and parsing are left to
/// whoever reads it. Validity is a non-nullable enum and is always written, while ValidityReason is
/// dropped when null.
/// </summary>
public interface ISharePointAccount {
  [JsonProperty("homeAccountId", NullValueHandling=NullValueHandling.Ignore)]
  string HomeAccountId {
    get;
    set;
  }

  [JsonProperty("lastCheckedUtc", NullValueHandling=NullValueHandling.Ignore)]
  string LastCheckedUtc {
    get;
    set;
  }

  [JsonProperty("tenantDisplay", NullValueHandling=NullValueHandling.Ignore)]
  string TenantDisplay {
    get;
    set;
  }

  [JsonProperty("tenantId", NullValueHandling=NullValueHandling.Ignore)]
  string TenantId {
    get;
    set;
  }

  [JsonProperty("username", NullValueHandling=NullValueHandling.Ignore)]
  string Username {
    get;
    set;
  }

  [JsonProperty("validity", NullValueHandling=NullValueHandling.Ignore)]
  ESharePointAccountValidity Validity {
    get;
    set;
  }

  [JsonProperty("validityReason", NullValueHandling=NullValueHandling.Ignore)]
  string ValidityReason {
    get;
    set;
  }

}

/// <summary>
/// Its nine keys use underscore names such as "move_from", unlike the camelCase keys elsewhere, so
/// the C# names cannot be used to guess the keys. All nine are non-nullable enums and are always
/// written.
/// </summary>
public interface ISideBySideMarkupScheme {
  [JsonProperty("delete", NullValueHandling=NullValueHandling.Ignore)]
  ESideBySideColorPaletteKey Delete {
    get;
    set;
  }

  [JsonProperty("ignore", NullValueHandling=NullValueHandling.Ignore)]
  ESideBySideColorPaletteKey Ignore {
    get;
    set;
  }

  [JsonProperty("insert", NullValueHandling=NullValueHandling.Ignore)]
  ESideBySideColorPaletteKey Insert {
    get;
    set;
  }

  [JsonProperty("match", NullValueHandling=NullValueHandling.Ignore)]
  ESideBySideColorPaletteKey Match {
    get;
    set;
  }

  [JsonProperty("modify", NullValueHandling=NullValueHandling.Ignore)]
  ESideBySideColorPaletteKey Modify {
    get;
    set;
  }

  [JsonProperty("move_from", NullValueHandling=NullValueHandling.Ignore)]
  ESideBySideColorPaletteKey MoveFrom {
    get;
    set;
  }

  [JsonProperty("move_to", NullValueHandling=NullValueHandling.Ignore)]
  ESideBySideColorPaletteKey MoveTo {
    get;
    set;
  }

  [JsonProperty("replace_delete", NullValueHandling=NullValueHandling.Ignore)]
  ESideBySideColorPaletteKey ReplaceDelete {
    get;
    set;
  }

  [JsonProperty("replace_insert", NullValueHandling=NullValueHandling.Ignore)]
  ESideBySideColorPaletteKey ReplaceInsert {
    get;
    set;
  }

}

/// <summary>
/// All three members are strings, and each is omitted when null.
/// </summary>
public interface IStatusTag {
  [JsonProperty("color", NullValueHandling=NullValueHandling.Ignore)]
  string Color {
    get;
    set;
  }

  [JsonProperty("label", NullValueHandling=NullValueHandling.Ignore)]
  string Label {
    get;
    set;
  }

  [JsonProperty("shortcut", NullValueHandling=NullValueHandling.Ignore)]
  string Shortcut {
    get;
    set;
  }

}

/// <summary>
/// Kind is always written. Value is typed object, so its JSON shape is not fixed by this type.
/// </summary>
public interface ISuccessResult {
  [JsonProperty("kind", NullValueHandling=NullValueHandling.Ignore)]
  ESuccessResultKind Kind {
    get;
    set;
  }

  [JsonProperty("value", NullValueHandling=NullValueHandling.Ignore)]
  object Value {
    get;
    set;
  }

}

/// <summary>
/// These keys are snake_case. TelemetryEnabled is a plain bool and always serialized, while
/// DisableFetchTracking is a bool? and disappears when null.
/// </summary>
public interface ITelemetryConfig {
  [JsonProperty("disable_fetch_tracking", NullValueHandling=NullValueHandling.Ignore)]
  bool? DisableFetchTracking {
    get;
    set;
  }

  [JsonProperty("host", NullValueHandling=NullValueHandling.Ignore)]
  string Host {
    get;
    set;
  }

  [JsonProperty("instrumentation_key", NullValueHandling=NullValueHandling.Ignore)]
  string InstrumentationKey {
    get;
    set;
  }

  [JsonProperty("session_id", NullValueHandling=NullValueHandling.Ignore)]
  string SessionId {
    get;
    set;
  }

  [JsonProperty("telemetry_enabled", NullValueHandling=NullValueHandling.Ignore)]
  bool TelemetryEnabled {
    get;
    set;
  }

}

}
