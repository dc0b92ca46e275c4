/*
 * Defines the JSON shapes passed over the frontend bridge as C# interfaces. Each property is bound
 * by JsonProperty to a camelCase key, or a snake_case key for a few markup-scheme entries, with
 * NullValueHandling.Ignore. With that setting Json.NET leaves a null member out when writing and
 * skips a JSON null when reading. IItemLocator is the common pointer to an item: search results
 * and version details each carry their own locator and a parent, and search results also carry
 * children. Next-step categories nest output items and config items, and config items in turn nest
 * selection items and visibility conditions.
 */
using System.Collections.Generic;
using Lornetec.Culture;
using Lornetec.WPF;
using Newtonsoft.Json;

namespace Lornetec.FrontendBundle {
    /// <summary>
    /// Every member is nullable, so a style can set any subset of emphasis, colours, strikethrough,
    /// underline and weight. Members left unset are omitted from the JSON rather than sent as null.
    /// </summary>
    public interface IInlineMarkupSchemeTextStyle
    {
        [JsonProperty("emphasis", NullValueHandling = NullValueHandling.Ignore)]
        EInlineMarkupSchemeTextStyleEmphasis? Emphasis { get; set; }

        /// <summary>
        /// Colours are plain strings; nothing here checks their format, so any value set is passed
        /// through unchanged.
        /// </summary>
        [JsonProperty("highlightColor", NullValueHandling = NullValueHandling.Ignore)]
        string HighlightColor { get; set; }

        [JsonProperty("strikethrough", NullValueHandling = NullValueHandling.Ignore)]
        EInlineMarkupSchemeTextStyleStrikethrough? Strikethrough { get; set; }

        [JsonProperty("textColor", NullValueHandling = NullValueHandling.Ignore)]
        string TextColor { get; set; }

        [JsonProperty("underline", NullValueHandling = NullValueHandling.Ignore)]
        EInlineMarkupSchemeTextStyleUnderline? Underline { get; set; }

        [JsonProperty("weight", NullValueHandling = NullValueHandling.Ignore)]
        EInlineMarkupSchemeTextStyleWeight? Weight { get; set; }

    }

    /// <summary>
    /// Path is a list of string segments, and a locator can also carry a search query and a version
    /// identifier. Any of the three that is null is dropped, so a locator with only Path set
    /// serializes as just {"path":[...]}.
    /// </summary>
    public interface IItemLocator
    {
        [JsonProperty("path", NullValueHandling = NullValueHandling.Ignore)]
        List<string> Path { get; set; }
        [JsonProperty("searchQuery", NullValueHandling = NullValueHandling.Ignore)]
        string SearchQuery { get; set; }
        [JsonProperty("versionIdentifier", NullValueHandling = NullValueHandling.Ignore)]
        string VersionIdentifier { get; set; }

    }

    /// <summary>
    /// Both shortcuts are uninterpreted strings, keyed as nextOperation and previousOperation.
    /// </summary>
    public interface IKeyboardShortcuts
    {
        [JsonProperty("nextOperation", NullValueHandling = NullValueHandling.Ignore)]
        string NextOperation { get; set; }

        [JsonProperty("previousOperation", NullValueHandling = NullValueHandling.Ignore)]
        string PreviousOperation { get; set; }

    }

    /// <summary>
    /// DefaultZipped, IsIntegration and IsMultipleSelect are plain bool, not bool?, so
    /// NullValueHandling.Ignore never removes them: false is still written, unlike the nullable
    /// flags on output items.
    /// </summary>
    public interface INextStepCategory
    {
        [JsonProperty("actionLabel", NullValueHandling = NullValueHandling.Ignore)]
        string ActionLabel { get; set; }

        [JsonProperty("configItems", NullValueHandling = NullValueHandling.Ignore)]
        List<INextStepOutputConfigItem> ConfigItems { get; set; }

        [JsonProperty("defaultZipped", NullValueHandling = NullValueHandling.Ignore)]
        bool DefaultZipped { get; set; }

        [JsonProperty("icon", NullValueHandling = NullValueHandling.Ignore)]
        ENextStepCategoryIcon Icon { get; set; }

        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        string Id { get; set; }

        [JsonProperty("infoLink", NullValueHandling = NullValueHandling.Ignore)]
        string InfoLink { get; set; }

        [JsonProperty("isIntegration", NullValueHandling = NullValueHandling.Ignore)]
        bool IsIntegration { get; set; }

        [JsonProperty("isMultipleSelect", NullValueHandling = NullValueHandling.Ignore)]
        bool IsMultipleSelect { get; set; }

        [JsonProperty("label", NullValueHandling = NullValueHandling.Ignore)]
        string Label { get; set; }

        /// <summary>
        /// Outputs lists the items offered under this category, and each output item can hold
        /// ConfigItems of its own besides the category's.
        /// </summary>
        [JsonProperty("outputs", NullValueHandling = NullValueHandling.Ignore)]
        List<INextStepOutputItem> Outputs { get; set; }

        [JsonProperty("ribbonLabel", NullValueHandling = NullValueHandling.Ignore)]
        string RibbonLabel { get; set; }

        [JsonProperty("subLabel", NullValueHandling = NullValueHandling.Ignore)]
        string SubLabel { get; set; }

    }

    /// <summary>
    /// The same config-item shape is used both directly on a category and on each output item.
    /// </summary>
    public interface INextStepOutputConfigItem
    {
        [JsonProperty("defaultValue", NullValueHandling = NullValueHandling.Ignore)]
        string DefaultValue { get; set; }

        [JsonProperty("group", NullValueHandling = NullValueHandling.Ignore)]
        ENextStepOutputGroup Group { get; set; }

        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        string Id { get; set; }

        [JsonProperty("infoLabel", NullValueHandling = NullValueHandling.Ignore)]
        string InfoLabel { get; set; }

        [JsonProperty("label", NullValueHandling = NullValueHandling.Ignore)]
        string Label { get; set; }

        [JsonProperty("selectItems", NullValueHandling = NullValueHandling.Ignore)]
        List<INextStepSelectionItem> SelectItems { get; set; }

        [JsonProperty("visibilityConditions", NullValueHandling = NullValueHandling.Ignore)]
        List<INextStepVisibilityCondition> VisibilityConditions { get; set; }

    }

    /// <summary>
    /// DefaultSelected and Disabled are bool? here, so an unset flag is omitted rather than written
    /// as false; this differs from the plain bool flags on INextStepCategory.
    /// </summary>
    public interface INextStepOutputItem
    {
        [JsonProperty("availableFileExtensions", NullValueHandling = NullValueHandling.Ignore)]
        List<ENextStepOutputExtension> AvailableFileExtensions { get; set; }

        [JsonProperty("configItems", NullValueHandling = NullValueHandling.Ignore)]
        List<INextStepOutputConfigItem> ConfigItems { get; set; }

        [JsonProperty("defaultExtension", NullValueHandling = NullValueHandling.Ignore)]
        ENextStepOutputExtension DefaultExtension { get; set; }

        [JsonProperty("defaultFileName", NullValueHandling = NullValueHandling.Ignore)]
        string DefaultFileName { get; set; }

        [JsonProperty("defaultSelected", NullValueHandling = NullValueHandling.Ignore)]
        bool? DefaultSelected { get; set; }

        [JsonProperty("disabled", NullValueHandling = NullValueHandling.Ignore)]
        bool? Disabled { get; set; }

        [JsonProperty("disabledMessage", NullValueHandling = NullValueHandling.Ignore)]
        string DisabledMessage { get; set; }

        [JsonProperty("group", NullValueHandling = NullValueHandling.Ignore)]
        ENextStepOutputGroup Group { get; set; }

        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        string Id { get; set; }

        [JsonProperty("label", NullValueHandling = NullValueHandling.Ignore)]
        string Label { get; set; }

        /// <summary>
        /// The length limit is held as a double? rather than an integer, and a null leaves the
        /// limit out of the JSON.
        /// </summary>
        [JsonProperty("maxFileNameLength", NullValueHandling = NullValueHandling.Ignore)]
        double? MaxFileNameLength { get; set; }

    }

    public interface INextStepSelectionItem
    {
        [JsonProperty("label", NullValueHandling = NullValueHandling.Ignore)]
        string Label { get; set; }

        [JsonProperty("value", NullValueHandling = NullValueHandling.Ignore)]
        string Value { get; set; }

    }

    /// <summary>
    /// ItemId and ItemValue are strings, the same types as the Id and DefaultValue of
    /// INextStepOutputConfigItem.
    /// </summary>
    public interface INextStepVisibilityCondition
    {
        [JsonProperty("itemId", NullValueHandling = NullValueHandling.Ignore)]
        string ItemId { get; set; }

        [JsonProperty("itemValue", NullValueHandling = NullValueHandling.Ignore)]
        string ItemValue { get; set; }

        [JsonProperty("kind", NullValueHandling = NullValueHandling.Ignore)]
        ENextStepVisibilityConditionKind Kind { get; set; }

    }

    /// <summary>
    /// Every member is nullable or a reference, so only the values actually set are persisted.
    /// </summary>
    public interface IPersistedViewerValues
    {
        [JsonProperty("comparisonSummaryTopPanelExpanded", NullValueHandling = NullValueHandling.Ignore)]
        bool? ComparisonSummaryTopPanelExpanded { get; set; }

        [JsonProperty("filterOperationsToCurrentSheetOrPage", NullValueHandling = NullValueHandling.Ignore)]
        bool? FilterOperationsToCurrentSheetOrPage { get; set; }

        /// <summary>
        /// The three next-step members are lists of string lists, for example [["a","b"],["c"]].
        /// Their inner structure is not typed any further here.
        /// </summary>
        [JsonProperty("nextStepConfigValues", NullValueHandling = NullValueHandling.Ignore)]
        List<List<string>> NextStepConfigValues { get; set; }

        [JsonProperty("nextStepOptionFileExtensions", NullValueHandling = NullValueHandling.Ignore)]
        List<List<string>> NextStepOptionFileExtensions { get; set; }

        [JsonProperty("nextStepOptionSelections", NullValueHandling = NullValueHandling.Ignore)]
        List<List<string>> NextStepOptionSelections { get; set; }

        [JsonProperty("openedSidePanel", NullValueHandling = NullValueHandling.Ignore)]
        ESidePanel? OpenedSidePanel { get; set; }

        [JsonProperty("sidePanelPosition", NullValueHandling = NullValueHandling.Ignore)]
        EHand? SidePanelPosition { get; set; }

        [JsonProperty("sidePanelWidth", NullValueHandling = NullValueHandling.Ignore)]
        double? SidePanelWidth { get; set; }

        /// <summary>
        /// Typed as object, so any JSON value is accepted; on reading, Json.NET yields a JToken
        /// such as a JObject for an object, or a primitive for a scalar.
        /// </summary>
        [JsonProperty("tagSelections", NullValueHandling = NullValueHandling.Ignore)]
        object TagSelections { get; set; }   
    }

    /// <summary>
    /// A provider is identified by Id and shown with a Label and an icon source string.
    /// </summary>
    public interface IProviderDetails
    {
        [JsonProperty("iconSrc", NullValueHandling = NullValueHandling.Ignore)]
        string IconSrc { get; set; }

        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        string Id { get; set; }

        [JsonProperty("label", NullValueHandling = NullValueHandling.Ignore)]
        string Label { get; set; }

    }

    /// <summary>
    /// A search result links into the locator graph in three ways: its own Locator, its Parent and
    /// the Children list. Created and Modified are strings, not DateTime, so whatever format they
    /// arrive in is kept unchanged.
    /// </summary>
    public interface ISearchResultDetails
    {
        [JsonProperty("children", NullValueHandling = NullValueHandling.Ignore)]
        List<IItemLocator> Children { get; set; }

        [JsonProperty("created", NullValueHandling = NullValueHandling.Ignore)]
        string Created { get; set; }

        [JsonProperty("createdByName", NullValueHandling = NullValueHandling.Ignore)]
        string CreatedByName { get; set; }

        [JsonProperty("displayName", NullValueHandling = NullValueHandling.Ignore)]
        string DisplayName { get; set; }

        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        string Id { get; set; }

        [JsonProperty("kind", NullValueHandling = NullValueHandling.Ignore)]
        ESearchResultDetailsKind Kind { get; set; }

        [JsonProperty("locator", NullValueHandling = NullValueHandling.Ignore)]
        IItemLocator Locator { get; set; }

        [JsonProperty("modificationRestricted", NullValueHandling = NullValueHandling.Ignore)]
        bool? ModificationRestricted { get; set; }

        [JsonProperty("modified", NullValueHandling = NullValueHandling.Ignore)]
        string Modified { get; set; }

        [JsonProperty("modifiedByName", NullValueHandling = NullValueHandling.Ignore)]
        string ModifiedByName { get; set; }

        [JsonProperty("parent", NullValueHandling = NullValueHandling.Ignore)]
        IItemLocator Parent { get; set; }

        [JsonProperty("query", NullValueHandling = NullValueHandling.Ignore)]
        string Query { get; set; }

    }

    /// <summary>
    /// Every member is optional. The header and footer flags are bool?, so leaving them null omits
    /// them instead of sending false.
    /// </summary>
    public interface ISettingsConfig
    {
        [JsonProperty("initialTab", NullValueHandling = NullValueHandling.Ignore)]
        ESettingsTab? InitialTab { get; set; }

        [JsonProperty("locale", NullValueHandling = NullValueHandling.Ignore)]
        string Locale { get; set; }

        [JsonProperty("showFooter", NullValueHandling = NullValueHandling.Ignore)]
        bool? ShowFooter { get; set; }

        [JsonProperty("showHeader", NullValueHandling = NullValueHandling.Ignore)]
        bool? ShowHeader { get; set; }

        [JsonProperty("subtitle", NullValueHandling = NullValueHandling.Ignore)]
        string Subtitle { get; set; }

        [JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
        string Title { get; set; }

    }

    /// <summary>
    /// Each change kind maps to a palette key. The move and replace kinds use snake_case JSON names
    /// such as move_from and replace_insert, while every other key in this file is camelCase.
    /// </summary>
    public interface ISideBySideMarkupScheme
    {
        [JsonProperty("delete", NullValueHandling = NullValueHandling.Ignore)]
        ESideBySideColorPaletteKey Delete { get; set; }

        [JsonProperty("ignore", NullValueHandling = NullValueHandling.Ignore)]
        ESideBySideColorPaletteKey Ignore { get; set; }

        [JsonProperty("insert", NullValueHandling = NullValueHandling.Ignore)]
        ESideBySideColorPaletteKey Insert { get; set; }

        [JsonProperty("match", NullValueHandling = NullValueHandling.Ignore)]
        ESideBySideColorPaletteKey Match { get; set; }

        [JsonProperty("modify", NullValueHandling = NullValueHandling.Ignore)]
        ESideBySideColorPaletteKey Modify { get; set; }

        [JsonProperty("move_from", NullValueHandling = NullValueHandling.Ignore)]
        ESideBySideColorPaletteKey MoveFrom { get; set; }

        [JsonProperty("move_to", NullValueHandling = NullValueHandling.Ignore)]
        ESideBySideColorPaletteKey MoveTo { get; set; }

        [JsonProperty("replace_delete", NullValueHandling = NullValueHandling.Ignore)]
        ESideBySideColorPaletteKey ReplaceDelete { get; set; }

        [JsonProperty("replace_insert", NullValueHandling = NullValueHandling.Ignore)]
        ESideBySideColorPaletteKey ReplaceInsert { get; set; }

    }

    /// <summary>
    /// Color, Label and Shortcut are free strings with no format enforced here.
    /// </summary>
    public interface IStatusTag
    {
        [JsonProperty("color", NullValueHandling = NullValueHandling.Ignore)]
        string Color { get; set; }

        [JsonProperty("label", NullValueHandling = NullValueHandling.Ignore)]
        string Label { get; set; }

        [JsonProperty("shortcut", NullValueHandling = NullValueHandling.Ignore)]
        string Shortcut { get; set; }

    }

    /// <summary>
    /// Value is typed object so a result can carry any payload; when Value is null it is omitted.
    /// </summary>
    public interface ISuccessResult
    {
        [JsonProperty("kind", NullValueHandling = NullValueHandling.Ignore)]
        ESuccessResultKind Kind { get; set; }

        [JsonProperty("value", NullValueHandling = NullValueHandling.Ignore)]
        object Value { get; set; }

    }

    /// <summary>
    /// Repeats the search-result members (dates as strings, Locator, Parent, restriction flag) and
    /// adds the size, a current-version flag and a version display name.
    /// </summary>
    public interface IVersionDetails
    {
        /// <summary>
        /// Bytes is a non-nullable double, so a size of 0 is still written instead of being
        /// dropped.
        /// </summary>
        [JsonProperty("bytes", NullValueHandling = NullValueHandling.Ignore)]
        double Bytes { get; set; }

        [JsonProperty("created", NullValueHandling = NullValueHandling.Ignore)]
        string Created { get; set; }

        [JsonProperty("createdByName", NullValueHandling = NullValueHandling.Ignore)]
        string CreatedByName { get; set; }

        [JsonProperty("displayName", NullValueHandling = NullValueHandling.Ignore)]
        string DisplayName { get; set; }

        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        string Id { get; set; }

        /// <summary>
        /// IsCurrent is bool?, so an unknown state is omitted rather than reported as false.
        /// </summary>
        [JsonProperty("isCurrent", NullValueHandling = NullValueHandling.Ignore)]
        bool? IsCurrent { get; set; }

        [JsonProperty("kind", NullValueHandling = NullValueHandling.Ignore)]
        EVersionDetailsKind Kind { get; set; }

        [JsonProperty("locator", NullValueHandling = NullValueHandling.Ignore)]
        IItemLocator Locator { get; set; }

        [JsonProperty("modificationRestricted", NullValueHandling = NullValueHandling.Ignore)]
        bool? ModificationRestricted { get; set; }

        [JsonProperty("modified", NullValueHandling = NullValueHandling.Ignore)]
        string Modified { get; set; }

        [JsonProperty("modifiedByName", NullValueHandling = NullValueHandling.Ignore)]
        string ModifiedByName { get; set; }

        [JsonProperty("parent", NullValueHandling = NullValueHandling.Ignore)]
        IItemLocator Parent { get; set; }

        [JsonProperty("versionDisplayName", NullValueHandling = NullValueHandling.Ignore)]
        string VersionDisplayName { get; set; }

    }
}
