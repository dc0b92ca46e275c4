/*
 * Defines the JSON shape of customizations, mapping each C# name to a snake_case key. Most flags
 * are bool?, so an unset option writes no key, which differs from an explicit false. Nested types
 * carry markup schemes, color overrides, next steps and status tags. Properties typed object
 * accept any JSON value, so their shape is not checked here.
 */
namespace ElraVan.WebHost;

using System.Collections.Generic;
using Newtonsoft.Json;

public interface ICustomizations
{
	/// <summary>
	/// The key is given explicitly because, without the attribute, the PascalCase property name
	/// would be used as the key instead of this snake_case one. Null means the key is omitted.
	/// </summary>
	[JsonProperty(
		"adjust_comparison_button_hidden",
		NullValueHandling = NullValueHandling.Ignore)]
	bool? AdjustComparisonButtonHidden { get; set; }

	[JsonProperty(
		"adjust_comparison_learn_more_url",
		NullValueHandling = NullValueHandling.Ignore)]
	string AdjustComparisonLearnMoreUrl { get; set; }

	[JsonProperty(
		"annotations_visibility_control_hidden",
		NullValueHandling = NullValueHandling.Ignore)]
	bool? AnnotationsVisibilityControlHidden { get; set; }

	[JsonProperty(
		"app_menu_bar_visible",
		NullValueHandling = NullValueHandling.Ignore)]
	bool? AppMenuBarVisible { get; set; }

	[JsonProperty(
		"app_menu_compact",
		NullValueHandling = NullValueHandling.Ignore)]
	bool? AppMenuCompact { get; set; }

	/// <summary>
	/// Typed object, so a string, number or nested object all serialize; callers must know the
	/// expected shape themselves.
	/// </summary>
	[JsonProperty(
		"app_menu_mode",
		NullValueHandling = NullValueHandling.Ignore)]
	object AppMenuMode { get; set; }

	[JsonProperty("app_name", NullValueHandling = NullValueHandling.Ignore)]
	string AppName { get; set; }

	/// <summary>
	/// A nullable enum keeps "not set" apart from the enum's default member. When it is null, the
	/// key is dropped.
	/// </summary>
	[JsonProperty(
		"change_list_default_state",
		NullValueHandling = NullValueHandling.Ignore)]
	EPanelState? ChangeListDefaultState { get; set; }

	[JsonProperty(
		"changes_shown_default_state",
		NullValueHandling = NullValueHandling.Ignore)]
	ELegacyVisibleOperationsKindCustomization? ChangesShownDefaultState
	{ get; set; }

	[JsonProperty(
		"classification_analytics_enabled",
		NullValueHandling = NullValueHandling.Ignore)]
	bool? ClassificationAnalyticsEnabled { get; set; }

	[JsonProperty(
		"collapse_unchanged_pages_enabled",
		NullValueHandling = NullValueHandling.Ignore)]
	bool? CollapseUnchangedPagesEnabled { get; set; }

	[JsonProperty(
		"comparison_summary_bar_enabled",
		NullValueHandling = NullValueHandling.Ignore)]
	bool? ComparisonSummaryBarEnabled { get; set; }

	[JsonProperty(
		"cursor_button_hidden",
		NullValueHandling = NullValueHandling.Ignore)]
	bool? CursorButtonHidden { get; set; }

	[JsonProperty(
		"cursor_default_state",
		NullValueHandling = NullValueHandling.Ignore)]
	object CursorDefaultState { get; set; }

	[JsonProperty(
		"custom_page_description",
		NullValueHandling = NullValueHandling.Ignore)]
	string CustomPageDescription { get; set; }

	[JsonProperty(
		"deduplicate_header_footer_changes",
		NullValueHandling = NullValueHandling.Ignore)]
	bool? DeduplicateHeaderFooterChanges { get; set; }

	[JsonProperty(
		"default_annotations_visibility",
		NullValueHandling = NullValueHandling.Ignore)]
	bool? DefaultAnnotationsVisibility { get; set; }

	[JsonProperty(
		"default_comparison_summary_bar_expanded",
		NullValueHandling = NullValueHandling.Ignore)]
	bool? DefaultComparisonSummaryBarExpanded { get; set; }

	/// <summary>
	/// Typed object rather than bool?, so it can carry non-boolean values, unlike the bool
	/// isPlaceholder parameter of SetDocument.
	/// </summary>
	[JsonProperty(
		"default_is_placeholder",
		NullValueHandling = NullValueHandling.Ignore)]
	object DefaultIsPlaceholder { get; set; }

	[JsonProperty(
		"default_opened_side_panel",
		NullValueHandling = NullValueHandling.Ignore)]
	ESidePanel? DefaultOpenedSidePanel { get; set; }

	[JsonProperty(
		"default_revision_line_position",
		NullValueHandling = NullValueHandling.Ignore)]
	ERevisionLinePosition? DefaultRevisionLinePosition { get; set; }

	[JsonProperty(
		"default_side_panel_visibility",
		NullValueHandling = NullValueHandling.Ignore)]
	EChangeListVisibility? DefaultSidePanelVisibility { get; set; }

	[JsonProperty(
		"default_unchanged_pages_collapsed",
		NullValueHandling = NullValueHandling.Ignore)]
	bool? DefaultUnchangedPagesCollapsed { get; set; }

	[JsonProperty(
		"default_view",
		NullValueHandling = NullValueHandling.Ignore)]
	object DefaultView { get; set; }

	[JsonProperty(
		"download_enabled",
		NullValueHandling = NullValueHandling.Ignore)]
	bool? DownloadEnabled { get; set; }

	/// <summary>
	/// This is the only plain bool in this interface, so Ignore has no effect on it: it is always
	/// serialized, as false when never set.
	/// </summary>
	[JsonProperty(
		"lornetec_branded",
		NullValueHandling = NullValueHandling.Ignore)]
	bool LornetecBranded { get; set; }

	/// <summary>
	/// A nullable double: null drops the key, while 0 is written as 0. Zero is therefore a real
	/// threshold value rather than "unset".
	/// </summary>
	[JsonProperty(
		"font_size_change_threshold",
		NullValueHandling = NullValueHandling.Ignore)]
	double? FontSizeChangeThreshold { get; set; }

	[JsonProperty(
		"fullscreen_enabled",
		NullValueHandling = NullValueHandling.Ignore)]
	bool? FullscreenEnabled { get; set; }

	[JsonProperty(
		"help_enabled",
		NullValueHandling = NullValueHandling.Ignore)]
	bool? HelpEnabled { get; set; }

	/// <summary>
	/// Typed object even though IKeyboardShortcuts exists with nextOperation and previousOperation
	/// keys; nothing in this property enforces that shape.
	/// </summary>
	[JsonProperty(
		"keyboard_shortcuts",
		NullValueHandling = NullValueHandling.Ignore)]
	object KeyboardShortcuts { get; set; }

	[JsonProperty(
		"language_switcher_enabled",
		NullValueHandling = NullValueHandling.Ignore)]
	bool? LanguageSwitcherEnabled { get; set; }

	[JsonProperty(
		"links_enabled",
		NullValueHandling = NullValueHandling.Ignore)]
	bool? LinksEnabled { get; set; }

	[JsonProperty("locale", NullValueHandling = NullValueHandling.Ignore)]
	object Locale { get; set; }

	/// <summary>
	/// A nested inline scheme whose own entries are optional, so a partial scheme serializes only
	/// the styles that are set.
	/// </summary>
	[JsonProperty(
		"markup_scheme",
		NullValueHandling = NullValueHandling.Ignore)]
	IInlineMarkupScheme MarkupScheme { get; set; }

	[JsonProperty(
		"navigate_change_controls_hidden",
		NullValueHandling = NullValueHandling.Ignore)]
	bool? NavigateChangeControlsHidden { get; set; }

	/// <summary>
	/// A null list is omitted, but an empty list is written as [], so empty and unset give
	/// different output.
	/// </summary>
	[JsonProperty(
		"next_steps",
		NullValueHandling = NullValueHandling.Ignore)]
	List<INextStepCategory> NextSteps { get; set; }

	[JsonProperty(
		"operation_notes_enabled",
		NullValueHandling = NullValueHandling.Ignore)]
	bool? OperationNotesEnabled { get; set; }

	[JsonProperty(
		"print_enabled",
		NullValueHandling = NullValueHandling.Ignore)]
	bool? PrintEnabled { get; set; }

	[JsonProperty(
		"refresh_comparison_button_hidden",
		NullValueHandling = NullValueHandling.Ignore)]
	bool? RefreshComparisonButtonHidden { get; set; }

	[JsonProperty(
		"remember_preferences_enabled",
		NullValueHandling = NullValueHandling.Ignore)]
	bool? RememberPreferencesEnabled { get; set; }

	[JsonProperty(
		"repeated_chars",
		NullValueHandling = NullValueHandling.Ignore)]
	object RepeatedChars { get; set; }

	[JsonProperty(
		"search_enabled",
		NullValueHandling = NullValueHandling.Ignore)]
	bool? SearchEnabled { get; set; }

	[JsonProperty(
		"share_button_hidden",
		NullValueHandling = NullValueHandling.Ignore)]
	bool? ShareButtonHidden { get; set; }

	[JsonProperty(
		"show_changes_list",
		NullValueHandling = NullValueHandling.Ignore)]
	bool? ShowChangesList { get; set; }

	[JsonProperty(
		"show_style_changes",
		NullValueHandling = NullValueHandling.Ignore)]
	bool? ShowStyleChanges { get; set; }

	/// <summary>
	/// Uses the side-by-side scheme type, whereas MarkupScheme above uses the inline one; the two
	/// are separate settings.
	/// </summary>
	[JsonProperty(
		"simple_color_customization",
		NullValueHandling = NullValueHandling.Ignore)]
	ICustomizationsSimpleColorCustomization SimpleColorCustomization
	{ get; set; }

	[JsonProperty(
		"smart_promotions_enabled",
		NullValueHandling = NullValueHandling.Ignore)]
	bool? SmartPromotionsEnabled { get; set; }

	[JsonProperty(
		"status_tagging_enabled",
		NullValueHandling = NullValueHandling.Ignore)]
	bool? StatusTaggingEnabled { get; set; }

	/// <summary>
	/// Follows the same rule as NextSteps: null omits the key, and an empty list serializes as [].
	/// </summary>
	[JsonProperty("status_tags", NullValueHandling = NullValueHandling.Ignore)]
	List<IStatusTag> StatusTags { get; set; }

	/// <summary>
	/// Untyped like the other object properties, so any nested JSON passes through without a fixed
	/// shape.
	/// </summary>
	[JsonProperty(
		"theme_overrides",
		NullValueHandling = NullValueHandling.Ignore)]
	object ThemeOverrides { get; set; }

	[JsonProperty(
		"view_mode_buttons_hidden",
		NullValueHandling = NullValueHandling.Ignore)]
	bool? ViewModeButtonsHidden { get; set; }

	[JsonProperty(
		"zoom_button_hidden",
		NullValueHandling = NullValueHandling.Ignore)]
	bool? ZoomButtonHidden { get; set; }

	/// <summary>
	/// Typed object, so any JSON value serializes as given.
	/// </summary>
	[JsonProperty(
		"zoom_default_scale",
		NullValueHandling = NullValueHandling.Ignore)]
	object ZoomDefaultScale { get; set; }
}
