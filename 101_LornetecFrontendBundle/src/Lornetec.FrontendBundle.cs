namespace Lornetec.FrontendBundle {
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

	/// <summary>
	/// The extra methods exposed by the comparison-viewer that may be called from the host.
	/// </summary>
	public interface IComparisonViewerMethods {
		/// <summary>
		/// The comparison-viewer has been given changed page indexes, and they may not have been fetched yet.
		/// </summary>
		void SetChangedPageIndexes(EDocumentContext documentContext, List<double> changedPageIndexes);

		/// <summary>
		/// Sets the data to render in the viewer.
		/// </summary>
		void SetData(EComparisonViewerMethodsSetDataDataFormat dataFormat, string link);

		/// <summary>
		/// Sets the original or modified document and whether it should be treated as a placeholder.
		/// </summary>
		void SetDocument(EDocumentContext documentContext, string link, bool isPlaceholder, bool reloadMountedPages);

		/// <summary>
		/// Opens and closes the Help panel.
		/// </summary>
		void SetHelpOpen(bool value);

		/// <summary>
		/// Sets the Next Steps config.
		/// </summary>
		void SetNextSteps(List<INextStepCategory> value);

		/// <summary>
		/// Opens and closes the Operation List panel.
		/// </summary>
		void SetOperationListOpen(bool value);

		/// <summary>
		/// Sets the source and target markers for a scroll map.
		/// </summary>
		void SetScrollMap(EDocumentContextPair documentContextPair, string link);

		/// <summary>
		/// Toggles whether documents are scrolled together in Side-By-Side mode.
		/// </summary>
		void SetSyncScroll(bool value);

		/// <summary>
		/// Sets the compare view type to be rendered.
		/// </summary>
		void SetViewType(EViewType value);

		/// <summary>
		/// Intended for use by the viewer-host when responding to a request. requestId is the requestId from the
		/// request that was emitted from the viewer. The response value may be any value that can be passed to JSON.parse,
		/// which in most cases means a string of valid JSON.
		/// </summary>
		void SubmitRequest(string requestId, string value);

		/// <summary>
		/// Toggle debug tools.
		/// </summary>
		void ToggleDebugTools();
	}
	
	/// <summary>
	/// Methods the data utility can call on the host application to trigger the callback.
	/// </summary>
	public interface IDataUtilityMethods {
		/// <summary>
		/// Converts Legacy Side-By-Side data to unified two-way compatible data.
		/// </summary>
		string ConvertLegacyData(string rawJsonData);

		/// <summary>
		/// Converts CompareDocx data to unified two-way compatible data.
		/// </summary>
		string ConvertDocxData(string rawJsonData);

		/// <summary>
		/// Converts ComparePpt data to unified two-way compatible data.
		/// </summary>
		string ConvertPptxData(string rawJsonData);

		/// <summary>
		/// Converts CompareExcel data to unified two-way compatible data.
		/// </summary>
		string ConvertXlsxData(string rawJsonData);

		/// <summary>
		/// Generates a comparison report in CSV format using ideal data.
		/// </summary>
		string GenerateChangesReportCsv(string idealDataJson, string title, string viewType, string operationThemeJson, string inlineMarkupSchemeJson);

		/// <summary>
		/// Generates a comparison report in HTML format using ideal data.
		/// </summary>
		string GenerateChangesReportHtml(string idealDataJson, string title, string viewType, string operationThemeJson, string inlineMarkupSchemeJson);

		/// <summary>
		/// Generates a comparison report in JSON format using ideal data.
		/// </summary>
		string GenerateChangesReportJson(string idealDataJson, string viewType, string operationThemeJson, string inlineMarkupSchemeJson);

		/// <summary>
		/// Mounts the utility if it has been unmounted.
		/// </summary>
		void Mount();

		/// <summary>
		/// Unmounts the utility to free up resources.
		/// </summary>
		void Unmount();
	}
	
	/// <summary>
	/// The main configuration passed into the comparison viewer.
	/// </summary>
	public interface IComparisonViewerConfig {
		/// <summary>
		/// The layout of the app menu.
		/// </summary>
		[JsonProperty("appMenuMode", NullValueHandling = NullValueHandling.Ignore)]
		EAppMenuMode AppMenuMode { get; set; }

		/// <summary>
		/// Whether duplicated header and footer changes are deduplicated.
		/// Only applicable for DOCX documents.
		/// </summary>
		[JsonProperty("deduplicateHeaderFooterChanges", NullValueHandling = NullValueHandling.Ignore)]
		bool DeduplicateHeaderFooterChanges { get; set; }

		/// <summary>
		/// Whether the app menu bar starts as compact.
		/// </summary>
		[JsonProperty("defaultAppMenuCompact", NullValueHandling = NullValueHandling.Ignore)]
		bool DefaultAppMenuCompact { get; set; }

		/// <summary>
		/// Whether the Comparison Summary top panel is open.
		/// </summary>
		[JsonProperty("defaultComparisonSummaryTopPanelExpanded", NullValueHandling = NullValueHandling.Ignore)]
		bool? DefaultComparisonSummaryTopPanelExpanded { get; set; }

		/// <summary>
		/// Sets the default font size change threshold.
		/// </summary>
		[JsonProperty("defaultFontSizeChangeThreshold", NullValueHandling = NullValueHandling.Ignore)]
		double? DefaultFontSizeChangeThreshold { get; set; }

		/// <summary>
		/// The default to use when IsPlaceholder is not set when setting a document.
		/// </summary>
		[JsonProperty("defaultIsPlaceholder", NullValueHandling = NullValueHandling.Ignore)]
		bool DefaultIsPlaceholder { get; set; }

		/// <summary>
		/// The changes visible by default when showing Legacy Side-By-Side data. This is a
		/// non-nullable enum, so NullValueHandling.Ignore never takes effect here: the key is
		/// always written, and an unset value is sent as the enum's default member. Make the type
		/// nullable if the host needs to leave the choice to the viewer.
		/// </summary>
		[JsonProperty("defaultLegacyVisibleChanges", NullValueHandling = NullValueHandling.Ignore)]
		ELegacyVisibleOperationsKindCustomization DefaultLegacyVisibleChanges { get; set; }

		/// <summary>
		/// Overrides the locale detected by the browser.
		/// </summary>
		[JsonProperty("defaultLocale", NullValueHandling = NullValueHandling.Ignore)]
		ELocale? DefaultLocale { get; set; }

		/// <summary>
		/// The panel to open by default.
		/// </summary>
		[JsonProperty("defaultOpenedSidePanel", NullValueHandling = NullValueHandling.Ignore)]
		ESidePanel? DefaultOpenedSidePanel { get; set; }

		/// <summary>
		/// Sets the default visibility of the change list.
		/// </summary>
		[JsonProperty("defaultSidePanelVisibility", NullValueHandling = NullValueHandling.Ignore)]
		EChangeListVisibility DefaultSidePanelVisibility { get; set; }

		/// <summary>
		/// Sets the default view type.
		/// </summary>
		[JsonProperty("defaultView", NullValueHandling = NullValueHandling.Ignore)]
		EViewType DefaultView { get; set; }

		/// <summary>
		/// The override value for the display name of the modified document.
		/// </summary>
		[JsonProperty("displayNameModified", NullValueHandling = NullValueHandling.Ignore)]
		string DisplayNameModified { get; set; }

		/// <summary>
		/// The override value for the display name of the original document.
		/// </summary>
		[JsonProperty("displayNameOriginal", NullValueHandling = NullValueHandling.Ignore)]
		string DisplayNameOriginal { get; set; }

		/// <summary>
		/// Whether the option to download a changes report is offered.
		/// </summary>
		[JsonProperty("enableChangesReport", NullValueHandling = NullValueHandling.Ignore)]
		bool EnableChangesReport { get; set; }

		/// <summary>
		/// Whether collapsing unchanged pages is available.
		/// </summary>
		[JsonProperty("enableCollapseUnchangedPages", NullValueHandling = NullValueHandling.Ignore)]
		bool EnableCollapseUnchangedPages { get; set; }

		/// <summary>
		/// Whether the Comparison Summary top panel is enabled.
		/// </summary>
		[JsonProperty("enableComparisonSummaryTopPanel", NullValueHandling = NullValueHandling.Ignore)]
		bool EnableComparisonSummaryTopPanel { get; set; }

		/// <summary>
		/// Whether the option to "Download" is offered.
		/// </summary>
		[JsonProperty("enableDownload", NullValueHandling = NullValueHandling.Ignore)]
		bool EnableDownload { get; set; }

		/// <summary>
		/// Whether fetch tracking telemetry is sent.
		/// </summary>
		[JsonProperty("enableFetchTrackingTelemetry", NullValueHandling = NullValueHandling.Ignore)]
		bool EnableFetchTrackingTelemetry { get; set; }
		
		/// <summary>
		/// Whether the option to browser Fullscreen is available.
		/// </summary>
		[JsonProperty("enableFullscreen", NullValueHandling = NullValueHandling.Ignore)]
		bool EnableFullscreen { get; set; }

		/// <summary>
		/// Whether to show the help button
		/// </summary>
		[JsonProperty("enableHelp", NullValueHandling = NullValueHandling.Ignore)]
		bool EnableHelp { get; set; }

		/// <summary>
		/// Whether the option to change languages is available.
		/// </summary>
		[JsonProperty("enableLanguageSwitcher", NullValueHandling = NullValueHandling.Ignore)]
		bool EnableLanguageSwitcher { get; set; }

		/// <summary>
		/// Whether the option to edit (and display) operation notes is available.
		/// </summary>
		[JsonProperty("enableOperationNotes", NullValueHandling = NullValueHandling.Ignore)]
		bool EnableOperationNotes { get; set; }

		/// <summary>
		/// Whether the option to open the operations list is available.
		/// </summary>
		[JsonProperty("enableOperationsList", NullValueHandling = NullValueHandling.Ignore)]
		bool EnableOperationsList { get; set; }

		/// <summary>
		/// Whether the option to print is offered.
		/// </summary>
		[JsonProperty("enablePrint", NullValueHandling = NullValueHandling.Ignore)]
		bool EnablePrint { get; set; }
		
		/// <summary>
		/// Whether the status tagger is enabled.
		/// </summary>
		[JsonProperty("enableStatusTagging", NullValueHandling = NullValueHandling.Ignore)]
		bool EnableStatusTagging { get; set; }

		/// <summary>
		/// Whether telemetry is sent.
		/// </summary>
		[JsonProperty("enableTelemetry", NullValueHandling = NullValueHandling.Ignore)]
		bool EnableTelemetry { get; set; }

		/// <summary>
		/// The keyboard shortcuts in use.
		/// </summary>
		[JsonProperty("keyboardShortcuts", NullValueHandling = NullValueHandling.Ignore)]
		IKeyboardShortcuts KeyboardShortcuts { get; set; }

		/// <summary>
		/// The link to the data containing comparison result information.
		/// </summary>
		[JsonProperty("linkData", NullValueHandling = NullValueHandling.Ignore)]
		string LinkData { get; set; }

		/// <summary>
		/// The link to the generated comparison DOCX, which may be used when downloading Microsoft Word formatted documents.
		/// </summary>
		[JsonProperty("linkDocxData", NullValueHandling = NullValueHandling.Ignore)]
		string LinkDocxData { get; set; }

		/// <summary>
		/// The link to the PDF document used by the inline view.
		/// </summary>
		[JsonProperty("linkInlinePdf", NullValueHandling = NullValueHandling.Ignore)]
		string LinkInlinePdf { get; set; }

		/// <summary>
		/// The link to the XLSX document used by the inline view.
		/// </summary>
		[JsonProperty("linkInlineWorkbook", NullValueHandling = NullValueHandling.Ignore)]
		string LinkInlineWorkbook { get; set; }

		/// <summary>
		/// The link to the comparison data of the Legacy Side-By-Side compare.
		/// </summary>
		[JsonProperty("linkLegacySBSData", NullValueHandling = NullValueHandling.Ignore)]
		string LinkLegacySBSData { get; set; }

		/// <summary>
		/// The link to the PDF document (modified) used by the side-by-side view.
		/// </summary>
		[JsonProperty("linkModifiedPdf", NullValueHandling = NullValueHandling.Ignore)]
		string LinkModifiedPdf { get; set; }

		/// <summary>
		/// The link to the PDF document (original) used by the side-by-side view.
		/// </summary>
		[JsonProperty("linkOriginalPdf", NullValueHandling = NullValueHandling.Ignore)]
		string LinkOriginalPdf { get; set; }

		/// <summary>
		/// The link to the generated comparison PPTX, which may be used when downloading Microsoft PowerPoint formatted documents.
		/// </summary>
		[JsonProperty("linkPptxData", NullValueHandling = NullValueHandling.Ignore)]
		string LinkPptxData { get; set; }

		/// <summary>
		/// The link to the comparison scrollmap.
		/// </summary>
		[JsonProperty("linkScrollmap", NullValueHandling = NullValueHandling.Ignore)]
		string LinkScrollmap { get; set; }

		/// <summary>
		/// The link to the scrollmap from the modified document to the inline view.
		/// </summary>
		[JsonProperty("linkScrollmapModifiedToInline", NullValueHandling = NullValueHandling.Ignore)]
		string LinkScrollmapModifiedToInline { get; set; }

		/// <summary>
		/// The link to the scrollmap from the original document to the inline view.
		/// </summary>
		[JsonProperty("linkScrollmapOriginalToInline", NullValueHandling = NullValueHandling.Ignore)]
		string LinkScrollmapOriginalToInline { get; set; }

		/// <summary>
		/// The link to the data containing summary information.
		/// </summary>
		[JsonProperty("linkSummary", NullValueHandling = NullValueHandling.Ignore)]
		string LinkSummary { get; set; }

		/// <summary>
		/// The link to the generated comparison XLSX, which may be used when downloading Microsoft Excel formatted documents.
		/// </summary>
		[JsonProperty("linkXlsxData", NullValueHandling = NullValueHandling.Ignore)]
		string LinkXlsxData { get; set; }

		/// <summary>
		/// The styling applied when showing the inline view.
		/// </summary>
		[JsonProperty("markupSchemeInline", NullValueHandling = NullValueHandling.Ignore)]
		IInlineMarkupScheme MarkupSchemeInline { get; set; }

		/// <summary>
		/// The styling applied when showing the side-by-side view.
		/// </summary>
		[JsonProperty("markupSchemeSideBySide", NullValueHandling = NullValueHandling.Ignore)]
		ISideBySideMarkupScheme MarkupSchemeSideBySide { get; set; }

		/// <summary>
		/// All next step categories which will be displayed in "Next Step" Panel.
		/// </summary>
		[JsonProperty("nextSteps", NullValueHandling = NullValueHandling.Ignore)]
		List<INextStepCategory> NextSteps { get; set; }

		/// <summary>
		/// When not empty, overrides the location of the PDFJS cmaps (character maps).
		/// </summary>
		[JsonProperty("pdfJsCmapsUrl", NullValueHandling = NullValueHandling.Ignore)]
		string PdfJsCmapsUrl { get; set; }

		/// <summary>
		/// When not empty, overrides the location of the PDFJS standard fonts.
		/// </summary>
		[JsonProperty("pdfJsStandardFontsUrl", NullValueHandling = NullValueHandling.Ignore)]
		string PdfJsStandardFontsUrl { get; set; }

		/// <summary>
		/// Callbacks for persisting values.
		/// </summary>
		[JsonProperty("persistedValues", NullValueHandling = NullValueHandling.Ignore)]
		IPersistedViewerValues PersistedValues { get; set; }

		/// <summary>
		/// The profile name of the viewer.
		/// </summary>
		[JsonProperty("profileName", NullValueHandling = NullValueHandling.Ignore)]
		string ProfileName { get; set; }

		/// <summary>
		/// When set to true, the viewer filters will be restored to the values they had during their last use.
		/// </summary>
		[JsonProperty("rememberViewerFilters", NullValueHandling = NullValueHandling.Ignore)]
		bool? RememberViewerFilters { get; set; }

		/// <summary>
		/// Changes the position of the revision lines next to changes.
		/// </summary>
		[JsonProperty("revisionLinePosition", NullValueHandling = NullValueHandling.Ignore)]
		ERevisionLinePosition? RevisionLinePosition { get; set; }

		/// <summary>
		/// Whether the app menu bar is displayed.
		/// </summary>
		[JsonProperty("showAppMenuBar", NullValueHandling = NullValueHandling.Ignore)]
		bool ShowAppMenuBar { get; set; }

		/// <summary>
		/// Whether the branding is displayed.
		/// </summary>
		[JsonProperty("showBranding", NullValueHandling = NullValueHandling.Ignore)]
		bool ShowBranding { get; set; }

		/// <summary>
		/// Whether the buttons used for navigating changes are available.
		/// </summary>
		[JsonProperty("showNavigateChangeControls", NullValueHandling = NullValueHandling.Ignore)]
		bool ShowNavigateChangeControls { get; set; }

		/// <summary>
		/// Whether the share button is available.
		/// </summary>
		[JsonProperty("showShareButton", NullValueHandling = NullValueHandling.Ignore)]
		bool ShowShareButton { get; set; }

		/// <summary>
		/// Whether the buttons used for changing modes is available.
		/// </summary>
		[JsonProperty("showViewModeButtons", NullValueHandling = NullValueHandling.Ignore)]
		bool ShowViewModeButtons { get; set; }

		/// <summary>
		/// All status tags which will be displayed in the statuses dropdown list in status tagger.
		/// </summary>
		[JsonProperty("statusTags", NullValueHandling = NullValueHandling.Ignore)]
		List<IStatusTag> StatusTags { get; set; }

		/// <summary>
		/// The host of the anonymous telemetry.
		/// </summary>
		[JsonProperty("telemetryHost", NullValueHandling = NullValueHandling.Ignore)]
		string TelemetryHost { get; set; }

		/// <summary>
		/// The key for the anonymous telemetry.
		/// </summary>
		[JsonProperty("telemetryKey", NullValueHandling = NullValueHandling.Ignore)]
		string TelemetryKey { get; set; }

		/// <summary>
		/// The session id used for the telemetry.
		/// </summary>
		[JsonProperty("telemetrySessionId", NullValueHandling = NullValueHandling.Ignore)]
		string TelemetrySessionId { get; set; }

		/// <summary>
		/// CSS custom property overrides for the base theme values.
		/// </summary>
		[JsonProperty("themeOverrides", NullValueHandling = NullValueHandling.Ignore)]
		string ThemeOverrides { get; set; }
	}
	
	/// <summary>
	/// The details of a failed fetch or transaction.
	/// </summary>
	public interface IFailureResult {
		/// <summary>
		/// The error code.
		/// </summary>
		[JsonProperty("code", NullValueHandling = NullValueHandling.Ignore)]
		double Code { get; set; }
		
		/// <summary>
		/// The kind. Mapped to EFailureResultKind.
		/// </summary>
		[JsonProperty("kind", NullValueHandling = NullValueHandling.Ignore)]
		EFailureResultKind Kind { get; set; }
		
		/// <summary>
		/// The error response text.
		/// </summary>
		[JsonProperty("message", NullValueHandling = NullValueHandling.Ignore)]
		string Message { get; set; }
	}
	
	/// <summary>
	/// Information about a file, as returned by a file provider.
	/// 
	/// Some fields may be empty based on the file provider.
	/// </summary>
	public interface IFileDetails {
		/// <summary>
		/// The number of bytes of the file.
		/// </summary>
		[JsonProperty("bytes", NullValueHandling = NullValueHandling.Ignore)]
		double Bytes { get; set; }
		
		/// <summary>
		/// The date-time that the file was created.
		/// </summary>
		[JsonProperty("created", NullValueHandling = NullValueHandling.Ignore)]
		string Created { get; set; }
		
		/// <summary>
		/// The friendly name of the user that created the file.
		/// </summary>
		[JsonProperty("createdByName", NullValueHandling = NullValueHandling.Ignore)]
		string CreatedByName { get; set; }
		
		/// <summary>
		/// The display name of the file.
		/// </summary>
		[JsonProperty("displayName", NullValueHandling = NullValueHandling.Ignore)]
		string DisplayName { get; set; }
		
		/// <summary>
		/// The id from the provider determining its uniqueness.
		/// </summary>
		[JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
		string Id { get; set; }
		
		/// <summary>
		/// The kind. Mapped to EFileDetailsKind.
		/// </summary>
		[JsonProperty("kind", NullValueHandling = NullValueHandling.Ignore)]
		EFileDetailsKind Kind { get; set; }
		
		/// <summary>
		/// The locators to the linked files.
		/// </summary>
		[JsonProperty("linked", NullValueHandling = NullValueHandling.Ignore)]
		List<IItemLocator> Linked { get; set; }

		/// <summary>
		/// The locator to identify the file.
		/// </summary>
		[JsonProperty("locator", NullValueHandling = NullValueHandling.Ignore)]
		IItemLocator Locator { get; set; }

		/// <summary>
		/// Whether modifying the file is restricted.
		/// </summary>
		[JsonProperty("modificationRestricted", NullValueHandling = NullValueHandling.Ignore)]
		bool? ModificationRestricted { get; set; }

		/// <summary>
		/// The date-time that the file was last modified.
		/// </summary>
		[JsonProperty("modified", NullValueHandling = NullValueHandling.Ignore)]
		string Modified { get; set; }
		
		/// <summary>
		/// The friendly name of the user that last modified the file.
		/// </summary>
		[JsonProperty("modifiedByName", NullValueHandling = NullValueHandling.Ignore)]
		string ModifiedByName { get; set; }
		
		/// <summary>
		/// The versions of the file when the provider supports it.
		/// </summary>
		[JsonProperty("versions", NullValueHandling = NullValueHandling.Ignore)]
		List<IItemLocator> Versions { get; set; }
	}
	
	/// <summary>
	/// This interface may be used as an initial argument when mounting the file manager, or configuring it afterwards.
	/// </summary>
	public interface IFileManagerConfig {
		/// <summary>
		/// The list of file extensions accepted by the file manager, for example ["doc", "docx", "xls", "xlsx"].
		/// </summary>
		[JsonProperty("acceptedExtensions", NullValueHandling = NullValueHandling.Ignore)]
		List<string> AcceptedExtensions { get; set; }

		/// <summary>
		/// The initial location presented by the file manager.
		/// </summary>
		[JsonProperty("defaultLocation", NullValueHandling = NullValueHandling.Ignore)]
		IItemLocator DefaultLocation { get; set; }
		
		/// <summary>
		/// The id of the provider used by default.
		/// </summary>
		[JsonProperty("defaultProviderId", NullValueHandling = NullValueHandling.Ignore)]
		string DefaultProviderId { get; set; }
		
		/// <summary>
		/// Whether fetch tracking telemetry is sent.
		/// </summary>
		[JsonProperty("enableFetchTrackingTelemetry", NullValueHandling = NullValueHandling.Ignore)]
		bool EnableFetchTrackingTelemetry { get; set; }
		
		/// <summary>
		/// Whether telemetry is sent.
		/// </summary>
		[JsonProperty("enableTelemetry", NullValueHandling = NullValueHandling.Ignore)]
		bool EnableTelemetry { get; set; }

		/// <summary>
		/// Whether minor versions are hidden by default.
		/// </summary>
		[JsonProperty("hideMinorVersionsByDefault", NullValueHandling = NullValueHandling.Ignore)]
		bool? HideMinorVersionsByDefault { get; set; }

		/// <summary>
		/// Sets the locale.
		/// </summary>
		[JsonProperty("locale", NullValueHandling = NullValueHandling.Ignore)]
		ELocale? Locale { get; set; }

		/// <summary>
		/// Sets the usecase of the file manager.
		/// </summary>
		[JsonProperty("mode", NullValueHandling = NullValueHandling.Ignore)]
		EFileManagerMode Mode { get; set; }

		/// <summary>
		/// All initially available file manager providers.
		/// </summary>
		[JsonProperty("providers", NullValueHandling = NullValueHandling.Ignore)]
		List<IProviderDetails> Providers { get; set; }

		/// <summary>
		/// Optionally overrides the default initial path on the filesystem.
		/// </summary>
		[JsonProperty("saveFileLocalPath", NullValueHandling = NullValueHandling.Ignore)]
		string SaveFileLocalPath { get; set; }

		/// <summary>
		/// Optionally overrides the suggested name when a user is saving a file.
		/// </summary>
		[JsonProperty("saveFileSuggestedName", NullValueHandling = NullValueHandling.Ignore)]
		string SaveFileSuggestedName { get; set; }

		/// <summary>
		/// The host of the anonymous telemetry.
		/// </summary>
		[JsonProperty("telemetryHost", NullValueHandling = NullValueHandling.Ignore)]
		string TelemetryHost { get; set; }

		/// <summary>
		/// The key for the anonymous telemetry.
		/// </summary>
		[JsonProperty("telemetryKey", NullValueHandling = NullValueHandling.Ignore)]
		string TelemetryKey { get; set; }
	}
	
	/// <summary>
	/// The capabilities of a file provider.
	/// </summary>
	public interface IFileProviderCapabilities {
		/// <summary>
		/// Lists items that have been bookmarked by the user.
		/// </summary>
		[JsonProperty("enableBookmarkedItems", NullValueHandling = NullValueHandling.Ignore)]
		bool EnableBookmarkedItems { get; set; }
		
		/// <summary>
		/// The provider can copy items.
		/// </summary>
		[JsonProperty("enableCopy", NullValueHandling = NullValueHandling.Ignore)]
		bool EnableCopy { get; set; }
		
		/// <summary>
		/// The provider can create folders.
		/// </summary>
		[JsonProperty("enableCreateFolder", NullValueHandling = NullValueHandling.Ignore)]
		bool EnableCreateFolder { get; set; }

		/// <summary>
		/// The provider can delete folders or files.
		/// </summary>
		[JsonProperty("enableDelete", NullValueHandling = NullValueHandling.Ignore)]
		bool EnableDelete { get; set; }

		/// <summary>
		/// Whether the provider provides linked items.
		/// </summary>
		[JsonProperty("enableLinkedItems", NullValueHandling = NullValueHandling.Ignore)]
		bool EnableLinkedItems { get; set; }

		/// <summary>
		/// The provider can move items.
		/// </summary>
		[JsonProperty("enableMove", NullValueHandling = NullValueHandling.Ignore)]
		bool EnableMove { get; set; }

		/// <summary>
		/// Lists items that have been accessed recently.
		/// </summary>
		[JsonProperty("enableRecentItems", NullValueHandling = NullValueHandling.Ignore)]
		bool EnableRecentItems { get; set; }

		/// <summary>
		/// The provider can rename items.
		/// </summary>
		[JsonProperty("enableRename", NullValueHandling = NullValueHandling.Ignore)]
		bool EnableRename { get; set; }

		/// <summary>
		/// The provider can save folders and files.
		/// </summary>
		[JsonProperty("enableSave", NullValueHandling = NullValueHandling.Ignore)]
		bool EnableSave { get; set; }

		/// <summary>
		/// Whether the provider provides search results.
		/// </summary>
		[JsonProperty("enableSearch", NullValueHandling = NullValueHandling.Ignore)]
		bool EnableSearch { get; set; }

		/// <summary>
		/// The provider can select items.
		/// </summary>
		[JsonProperty("enableSelect", NullValueHandling = NullValueHandling.Ignore)]
		bool EnableSelect { get; set; }

		/// <summary>
		/// The provider supports versions of a file.
		/// </summary>
		[JsonProperty("enableVersioning", NullValueHandling = NullValueHandling.Ignore)]
		bool EnableVersioning { get; set; }
	}
	
	/// <summary>
	/// The configuration of a file provider.
	/// </summary>
	public interface IFileProviderConfig {
		/// <summary>
		/// Specified capabilities of a provider. Mapped to IFileProviderCapabilities.
		/// </summary>
		[JsonProperty("capabilities", NullValueHandling = NullValueHandling.Ignore)]
		IFileProviderCapabilities Capabilities { get; set; }

		/// <summary>
		/// The display name of a file provider. 
		/// </summary>
		[JsonProperty("providerName", NullValueHandling = NullValueHandling.Ignore)]
		string ProviderName { get; set; }

		/// <summary>
		/// The locator of the root of the file provider's location.
		/// </summary>
		[JsonProperty("rootLocator", NullValueHandling = NullValueHandling.Ignore)]
		List<string> RootLocator { get; set; }
	}
	
	/// <summary>
	/// Information about a folder, as returned by a file provider.
	/// 
	/// Some fields may be empty based on the file provider.
	/// </summary>
	public interface IFolderDetails {
		/// <summary>
		/// The locators for all items in the folder.
		/// </summary>
		[JsonProperty("children", NullValueHandling = NullValueHandling.Ignore)]
		List<IItemLocator> Children { get; set; }

		/// <summary>
		/// Whether modifying the contents of the folder is restricted.
		/// </summary>
		[JsonProperty("contentModificationRestricted", NullValueHandling = NullValueHandling.Ignore)]
		bool? ContentModificationRestricted { get; set; }
		
		/// <summary>
		/// The date-time that the folder was created.
		/// </summary>
		[JsonProperty("created", NullValueHandling = NullValueHandling.Ignore)]
		string Created { get; set; }

		/// <summary>
		/// The friendly name of the user that created the folder.
		/// </summary>
		[JsonProperty("createdByName", NullValueHandling = NullValueHandling.Ignore)]
		string CreatedByName { get; set; }

		/// <summary>
		/// The display name of the folder.
		/// </summary>
		[JsonProperty("displayName", NullValueHandling = NullValueHandling.Ignore)]
		string DisplayName { get; set; }

		/// <summary>
		/// The id from the provider determining its uniqueness.
		/// </summary>
		[JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
		string Id { get; set; }

		/// <summary>
		/// The kind. Mapped to EFolderDetailsKind.
		/// </summary>
		[JsonProperty("kind", NullValueHandling = NullValueHandling.Ignore)]
		EFolderDetailsKind Kind { get; set; }

		/// <summary>
		/// The locator to identify the folder.
		/// </summary>
		[JsonProperty("locator", NullValueHandling = NullValueHandling.Ignore)]
		IItemLocator Locator { get; set; }
		
		/// <summary>
		/// Whether modifying the folder is restricted.
		/// </summary>
		[JsonProperty("modificationRestricted", NullValueHandling = NullValueHandling.Ignore)]
		bool? ModificationRestricted { get; set; }
		
		/// <summary>
		/// The date-time that the folder was last modified.
		/// </summary>
		[JsonProperty("modified", NullValueHandling = NullValueHandling.Ignore)]
		string Modified { get; set; }

		/// <summary>
		/// The friendly name of the user that last modified the folder.
		/// </summary>
		[JsonProperty("modifiedByName", NullValueHandling = NullValueHandling.Ignore)]
		string ModifiedByName { get; set; }
		
		/// <summary>
		/// Extra message displayed to show the result of a search query.
		/// </summary>
		[JsonProperty("searchMessage", NullValueHandling = NullValueHandling.Ignore)]
		string SearchMessage { get; set; }
		
		/// <summary>
		/// The search mode. Mapped to EFolderDetailsSearchMode.
		/// </summary>
		[JsonProperty("searchMode", NullValueHandling = NullValueHandling.Ignore)]
		EFolderDetailsSearchMode? SearchMode { get; set; }

		/// <summary>
		/// The subkind. Mapped to EFolderDetailsSubKind.
		/// </summary>
		[JsonProperty("subKind", NullValueHandling = NullValueHandling.Ignore)]
		EFolderDetailsSubKind? SubKind { get; set; }
	}

	/// <summary>
	/// Controls how to style changes in the inline view.
	/// </summary>
	public interface IInlineMarkupScheme {
		/// <summary>
		/// Applied to individual cells deleted in tables.
		/// </summary>
		[JsonProperty("cellDelete", NullValueHandling = NullValueHandling.Ignore)]
		IInlineMarkupSchemeCellStyle CellDelete { get; set; }

		/// <summary>
		/// Applied to individual cells inserted in tables.
		/// </summary>
		[JsonProperty("cellInsert", NullValueHandling = NullValueHandling.Ignore)]
		IInlineMarkupSchemeCellStyle CellInsert { get; set; }

		/// <summary>
		/// Applied to individual cells merged in tables.
		/// </summary>
		[JsonProperty("cellMerge", NullValueHandling = NullValueHandling.Ignore)]
		IInlineMarkupSchemeCellStyle CellMerge { get; set; }

		/// <summary>
		/// Applied to individual cells modified in tables.
		/// </summary>
		[JsonProperty("cellModified", NullValueHandling = NullValueHandling.Ignore)]
		IInlineMarkupSchemeTextStyle CellModified { get; set; }

		/// <summary>
		/// Applied to individual cells split in tables.
		/// </summary>
		[JsonProperty("cellSplit", NullValueHandling = NullValueHandling.Ignore)]
		IInlineMarkupSchemeCellStyle CellSplit { get; set; }

		/// <summary>
		/// Applied to a whole table column deleted.
		/// </summary>
		[JsonProperty("columnDeleted", NullValueHandling = NullValueHandling.Ignore)]
		IInlineMarkupSchemeCellStyle ColumnDeleted { get; set; }

		/// <summary>
		/// Applied to a whole table column inserted.
		/// </summary>
		[JsonProperty("columnInserted", NullValueHandling = NullValueHandling.Ignore)]
		IInlineMarkupSchemeCellStyle ColumnInserted { get; set; }

		/// <summary>
		/// Applied to whole table rows deleted.
		/// </summary>
		[JsonProperty("rowDeleted", NullValueHandling = NullValueHandling.Ignore)]
		IInlineMarkupSchemeCellStyle RowDeleted { get; set; }

		/// <summary>
		/// Applied to whole table rows inserted.
		/// </summary>
		[JsonProperty("rowInserted", NullValueHandling = NullValueHandling.Ignore)]
		IInlineMarkupSchemeCellStyle RowInserted { get; set; }

		/// <summary>
		/// Applied to deleted text.
		/// </summary>
		[JsonProperty("textDeletion", NullValueHandling = NullValueHandling.Ignore)]
		IInlineMarkupSchemeTextStyle TextDeletion { get; set; }

		/// <summary>
		/// Applied to inserted text.
		/// </summary>
		[JsonProperty("textInsertion", NullValueHandling = NullValueHandling.Ignore)]
		IInlineMarkupSchemeTextStyle TextInsertion { get; set; }

		/// <summary>
		/// Applied to text moved from its original position.
		/// </summary>
		[JsonProperty("textMoveFrom", NullValueHandling = NullValueHandling.Ignore)]
		IInlineMarkupSchemeTextStyle TextMoveFrom { get; set; }

		/// <summary>
		/// Applied to text moved to its new position.
		/// </summary>
		[JsonProperty("textMoveTo", NullValueHandling = NullValueHandling.Ignore)]
		IInlineMarkupSchemeTextStyle TextMoveTo { get; set; }
	}
	
	/// <summary>
	/// The styling applied to whole table cells in the inline view. It is used for cell delete,
	/// insert, merge and split, and for whole column and row insertions and deletions. Modified
	/// cells use IInlineMarkupSchemeTextStyle instead, so a highlight color set here does not apply
	/// to them. A null HighlightColor is left out of the JSON entirely rather than sent as null.
	/// </summary>
	public interface IInlineMarkupSchemeCellStyle {
		/// <summary>
		/// Sets the background color for a cell or range of cells.
		/// </summary>
		[JsonProperty("highlightColor", NullValueHandling = NullValueHandling.Ignore)]
		string HighlightColor { get; set; }
	}
}
