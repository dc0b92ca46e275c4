/*
 * Holds the program's fixed English user-facing text: message boxes, balloon notifications,
 * labels, tooltips and error messages. Every entry is a string constant except one static method,
 * which builds a message around an action name. Member names end in suffixes such as
 * _CompareSelector, _CompareSelectorDisplay, _Settings and _Activation that group related texts,
 * while general errors and balloons have no suffix. The class keeps no state, so its members can
 * be read in any order and from any thread. Several texts carry a literal {{CONTACT_PLACEHORDER}}
 * token, and nothing in this class replaces it.
 */
namespace Lornetec.Localization
{
	/// <summary>
	/// Static and made only of constants plus one expression-bodied method, so there is nothing to
	/// construct or initialize; every member is reached through the type name, e.g.
	/// Localization.AppName.
	/// </summary>
	public static class Localization
	{
		#region Messages

		/// <summary>
		/// Builds a new string on each call by interpolating actionName into the sentence. Inside
		/// an interpolated string four braces render as two, so the output holds the same
		/// {{CONTACT_PLACEHORDER}} token as the plain constants below. For example, actionName
		/// "comparison" gives "Lornetec couldn’t launch the comparison because...". A null
		/// actionName is inserted as empty text, which leaves two spaces before "because".
		/// </summary>
		public static string ProcessNotRespondingErrorMsg(string actionName) =>
			$"Lornetec couldn’t launch the {actionName} because an unknown error occurred.\n\nPlease contact us at\n{{{{CONTACT_PLACEHORDER}}}} for help.";

		#endregion

		/// <summary>
		/// Because this value and every one below is const, it is copied into each calling assembly
		/// at compile time; an edited text reaches another assembly only after that assembly is
		/// rebuilt. Being const also lets these texts serve as attribute arguments or switch case
		/// labels.
		/// </summary>
		public const string ActivationBalloonTitleMsg = "Thanks for activating Lornetec!";

		public const string ActivationBalloonContentMsg = "Click here to start a comparison";

		/// <summary>
		/// Has the same wording as the activation balloon content but is a separate constant, so
		/// rewording one leaves the other unchanged.
		/// </summary>
		public const string TrayIconTooltipMsg = "Click here to start a comparison";

		public const string TelemetryWasTurnOnByDefaultMsg =
			"Lornetec collects usage data to help us improve our products. Click this notification to learn more or opt-out.";

		public const string AppName = "Lornetec";

		/// <summary>
		/// Drop-area and header texts for the two sides: the left side is called the older document
		/// and the right side the newer one, and both sub-headers read just "Document".
		/// </summary>
		public const string DragElementMsg_CompareSelector = "Or drag here";
		public const string LeftDocumentHeader_CompareSelector = "Older Document";
		public const string LeftDocumentSubHeader_CompareSelector = "Document";
		public const string RightDocumentSubHeader_CompareSelector = "Document";
		public const string RightDocumentHeader_CompareSelector = "Newer Document";

		public const string DropFileHere_CompareSelector = "Drop document here";
		/// <summary>
		/// The three password texts follow a sequence: a notice that the document is protected, the
		/// input hint, and the reply when the entered password does not match.
		/// </summary>
		public const string PasswordLabel_CompareSelector = "This document is password-protected.";
		public const string PasswordPlaceholderLabel_CompareSelector = "Enter document password";
		public const string PasswordErrorMsg_CompareSelector = "That password doesn’t match. Try again?";
		public const string CompareButtonContent_CompareSelector = "Compare";

		public const string PleaseSelectTwoFilesDialogMsg_CompareSelector =
			"Please select two files to launch a comparison.";

		/// <summary>
		/// The accepted file types are written into the sentence and are not built from any list of
		/// types, so changing which files are accepted means editing this text by hand.
		/// </summary>
		public const string CantCompareThoseFilesDialogMsg_CompareSelector =
			"Lornetec cannot compare these filetypes. The accepted filetypes are Word, Powerpoint, Excel and PDF files.";

		/// <summary>
		/// Several labels (New Comparison, Settings, Sync Scrolling, Show Help, User Manual) store
		/// an underscore before one letter, so any code that shows or compares these strings as
		/// plain text will see it.
		/// </summary>
		public const string StartNewComparisonLabel_CompareSelectorDisplay = "_New Comparison";
		public const string StartNewComparisonTooltip_CompareSelectorDisplay = "Start a new comparison";
		/// <summary>
		/// Save and print texts are split by side: left-side texts mention red highlights and
		/// right-side texts mention green ones, which matches the older-left, newer-right headers
		/// above.
		/// </summary>
		public const string SaveLeftLabel_CompareSelectorDisplay = "Save Left Side";
		public const string SaveLeftTooltip_CompareSelectorDisplay = "Save the left side as a PDF, including the red change highlights";
		public const string SaveRightLabel_CompareSelectorDisplay = "Save Right Side";
		public const string SaveRightTooltip_CompareSelectorDisplay = "Save the right side as a PDF, including the green change highlights";
		public const string PrintLeftLabel_CompareSelectorDisplay = "Print Left Side";
		public const string PrintLeftTooltip_CompareSelectorDisplay = "Print the left side, including the red change highlights";
		public const string PrintRightLabel_CompareSelectorDisplay = "Print Right Side";
		public const string PrintRightTooltip_CompareSelectorDisplay = "Print the right side, including the green change highlights";
		public const string ExportAsTrackChangesLabel_CompareSelectorDisplay = "Export as Tracked Changes";
		/// <summary>
		/// Names Microsoft Office as the means of the tracked-changes export; the matching error
		/// text below limits that export to same-format Office pairs.
		/// </summary>
		public const string ExportAsTrackChangesTooltip_CompareSelectorDisplay = "Export and compare the documents using Microsoft Office";
		public const string ExportSideBySideLabel_CompareSelectorDisplay = "Export Side-by-Side";
		public const string ExportSideBySideTooltip_CompareSelectorDisplay = "Exports the full comparison to a single PDF";
		public const string ExportSingleDocLabel_CompareSelectorDisplay = "Export Single Document View";
		/// <summary>
		/// Describes the single-page export as showing the newer document with its insertions,
		/// while deletions appear only as annotations.
		/// </summary>
		public const string ExportSingleDocTooltip_CompareSelectorDisplay = "Exports the full comparison to a single PDF in single page mode, with newer document and insertions visible, deletions visible as annotations";
		public const string SettingsLabel_CompareSelectorDisplay = "_Settings";
		public const string SyncScrollLabel_CompareSelectorDisplay = "_Sync Scrolling";
		public const string SyncScrollTooltip_CompareSelectorDisplay = "Keep both sides aligned while scrolling";
		public const string ChangeListOpenedLabel_CompareSelectorDisplay = "Show Change List";
		public const string ChangeListOpenedTooltip_CompareSelectorDisplay = "Open/Close change list panel";
		public const string StartTourLabel_CompareSelectorDisplay = "Show _Help";
		public const string StartTourTooltip_CompareSelectorDisplay = "Take a tour of the comparison viewer";
		public const string UserManualLabel_CompareSelectorDisplay = "User _Manual";
		public const string UserManualTooltip_CompareSelectorDisplay = "Open Lornetec user manual";
		public const string SbsViewLabel_CompareSelectorDisplay = "Side-by-Side View";
		public const string SbsViewTooltip_CompareSelectorDisplay = "Switch view mode to Side-by-Side";
		public const string SingleDocViewLabel_CompareSelectorDisplay = "Single Document View";
		public const string SingleDocViewTooltip_CompareSelectorDisplay = "Switch view mode to Single Document View";
		public const string DisabledSyncScrollForSingleDocTooltip_CompareSelectorDisplay = "Sync scroll is only used in Side-by-Side View mode";

		/// <summary>
		/// Uses \r\n breaks rather than the bare \n used in most messages; the first sentence
		/// breaks after "exported to" and is followed by a blank line.
		/// </summary>
		public const string ExportToTrackChangesErrorMessage_CompareSelectorDisplay =
			"This comparison couldn’t be exported to\r\ntracked changes.\r\n\r\nExporting to tracked changes only works for comparisons that are in the same Microsoft Office file format, such as Word-to-Word, PowerPoint-to-PowerPoint, and Excel-to-Excel.";

		public const string StartOnStartupLabel_Settings = "Launch Lornetec automatically when Windows starts";
		public const string HotKeyEnabledLabel_Settings = "Use a global shortcut to launch Lornetec from anywhere";
		public const string ErrorReportsDisabledLabel_Settings = "Send error reports";
		public const string StatisticsReportsLabel_Settings = "Send usage statistics";
		/// <summary>
		/// States its caveat inside the label, after a hyphen, instead of in a separate tooltip.
		/// </summary>
		public const string HardwareGraphicsAccelerationLabel_Settings = "Disable hardware graphics acceleration - disable only if experiencing graphic issues";
		public const string CefSharpLogging_Setting = "Enable logging for CefSharp";
		/// <summary>
		/// This label and HeaderFooterEnabledToolTip_Settings further down describe ignoring header
		/// and footer content, while the separate Headers and Footers entries describe comparing
		/// it.
		/// </summary>
		public const string HeaderFooterEnabledLabel_Settings = "Ignore changes inside headers and footers";
		public const string CompareFootnotesAndEndnotesLabel_Settings = "Footnotes and Endnotes";
		public const string CompareCoverPageLabel_Settings = "Cover Pages";
		public const string CompareHiddenTextLabel_Settings = "Hidden Text";
		public const string CompareTablesOfContentsLabel_Settings = "Tables of Contents";
		public const string CompareTablesOfContentsTooltip_Settings = "Compare tables of contents.";
		public const string CompareWatermarksLabel_Settings = "Watermarks";
		public const string CompareMathEquationsLabel_Settings = "Math Equations";
		public const string CompareBulletsAndNumberingsLabel_Settings = "Bullets and Numberings";
		public const string CompareBulletsAndNumberingsTooltip_Settings = "Compare bullets and numberings.";
		public const string CompareTables_Settings = "Tables";
		public const string CompareTablesTooltip_Settings = "Compare tables.";
		public const string CompareImages_Settings = "Images";
		public const string CompareImagesTooltip_Settings = "Compare images.";
		public const string CompareTextBoxes_Settings = "Text Boxes";
		public const string CompareTextBoxesTooltip_Settings = "Compare text boxes.";
		public const string CompareText_Settings = "Text";
		public const string CompareTextTooltip_Settings = "Compare text.";
		public const string CompareSpeakerNotes_Settings = "Speaker notes";
		public const string CompareSpeakerNotesTooltip_Settings = "Compare speaker notes.";
		public const string CompareSlideNumbers_Settings = "Slide numbers";
		public const string CompareSlideNumbersTooltip_Settings = "Show changes in page numbers.";
		public const string CompareGroupShapes_Settings = "Grouped shapes / Smart Art";
		public const string CompareGroupShapesTooltip_Settings = "Compare grouped shapes and Smart Art objects.";
		public const string CompareCharts_Settings = "Charts";
		public const string CompareChartsTooltip_Settings = "Compare charts";
		public const string CompareMasterSlide_Settings = "Slide master";
		public const string CompareMasterSlideTooltip_Settings = "Show changes on slide master.";
		public const string CompareComments_Settings = "Comments";
		public const string CompareCommentsTooltip_Settings = "Compare comments";
		public const string CompareTextStyles_Settings = "Text styling";
		public const string CompareTextStylesTooltip_Settings = "Show changes in text styling.";
		/// <summary>
		/// Headers and footers each get a label and a tooltip, and both tooltips say that page
		/// numbering changes are included.
		/// </summary>
		public const string CompareHeadersLabel_Settings = "Headers";
		public const string CompareFootersLabel_Settings = "Footers";
		public const string CompareHeadersToolTip_Settings = "Compare headers in the documents, including page numbering change";
		public const string CompareFootersToolTip_Settings = "Compare footers in the documents, including page numbering change";
		/// <summary>
		/// Four styling category labels; their tooltips, declared after the content-option
		/// tooltips, list the properties each one covers, e.g. font family, size and color under
		/// Font Changes.
		/// </summary>
		public const string StylingShowTextStylingLabel_Settings = "Text styling";
		public const string StylingShowFontChangesLabel_Settings = "Font Changes";
		public const string StylingShowLayoutChangesLabel_Settings = "Layout Changes";
		public const string StylingShowMiscellaneousLabel_Settings = "Miscellaneous";
		public const string CompareFootnotesAndEndnotesToolTip_Settings = "Markup for footnotes and endnotes changes will be shown";
		public const string CompareCoverPageToolTip_Settings = "Markup for changes on coverpage will be shown";
		public const string CompareHiddenTextToolTip_Settings = "Show and compare hidden text in the document";
		public const string CompareWatermarksToolTip_Settings = "Will show both old and new watermarks on the document";
		public const string CompareMathEquationsToolTip_Settings = "Show changes to MS Word-style math equations";
		public const string StylingShowTextStylingToolTip_Settings = "Text styling includes bold, italic, caps, underline";
		public const string StylingShowFontChangesToolTip_Settings = "Font changes includes font family, font size and color";
		public const string StylingShowLayoutChangesToolTip_Settings = "Layout related includes indent and text aligment";
		public const string StylingShowMiscellaneousToolTip_Settings = "All other styling changes like spacing, shadow, outline, borders etc.";
		public const string DebugToolsEnabledLabel_Settings = "Debug tools in comparison viewer";
		public const string DebugToolsEnabledToolTip_Settings = "Debug tools";
		public const string HeaderFooterEnabledToolTip_Settings = "Experimental: The contents of headers & footers will be ignored. This may reduce false positives";

		/// <summary>
		/// This is not an interpolated string, so the doubled braces stay as written and give the
		/// same literal {{CONTACT_PLACEHORDER}} token that the method at the top produces from
		/// quadrupled braces.
		/// </summary>
		public const string SaveLogsTooltip_Settings =
			"Sometimes, our support team may require your error logs to better understand issues with Lornetec.\nPlease send these error logs to {{CONTACT_PLACEHORDER}}";

		public const string SaveLogsBtnContent_Settings = "Export Error Logs";
		/// <summary>
		/// Says the update takes effect at the next computer restart, not the next app start.
		/// </summary>
		public const string UpdateInProgressMsg_Settings =
			"There is currently an update in progress that will take a few minutes to complete. The update will be applied the next time you restart your computer.";

		public const string UpdateNotNeededMsg_Settings = "You're running the latest version of Lornetec!";
		public const string ComparisonDefaultOutputConfigToolTip_Settings = "Select which type of output should be selected by default in the Comparison Launcher";
		public const string ComparisonDefaultOutputConfigLabel_Settings = "Default Comparison Output";
		public const string ChangeListToggleContent_Settings = "Initial state of Change List";
		public const string ChangeListToggleTooltip_Settings = "Controls whether the change list sidepane is opened or closed by default";
		public const string ChangesTypeContent_Settings = "Default changes shown";
		public const string ChangesTypeTooltip_Settings = "Controls what types of changes are shown by default";
		public const string ViewModeContent_Settings = "Default view mode";
		public const string ViewModeTooltip_Settings = "Controls the default comparison viewer view mode.";
		public const string FontSizeChangeThresholdContent_Settings = "Font size sensitivity";
		/// <summary>
		/// By its wording, size differences smaller than the entered number are reported as 'No
		/// change'; with a threshold of 1, for example, a change from 11 to 11.5 would fall below
		/// it.
		/// </summary>
		public const string FontSizeChangeThresholdTooltip_Settings = "For smaller differences between sizes than the given number, It'll be marked as 'No change'.";

		public const string SubTitleLabel_Activation = "To activate Lornetec, please choose one of the following options:";
		/// <summary>
		/// The 14-day trial length is part of the text and is not taken from any value, so a
		/// different trial length also means editing this string.
		/// </summary>
		public const string StartTrialGroupHeaderLabel_Activation = "Start a free 14-day trial";

		public const string StartTrialGroupSubtitleLabel_Activation =
			"Enter your details below. We’ll send you an email with your trial information.";

		public const string BuyLicenseGroupHeaderLabel_Activation = "Purchase a license";
		/// <summary>
		/// Ends in a colon and a space, so it reads as a lead-in to text placed right after it.
		/// </summary>
		public const string BuyLicenseGroupSubtitleLabel_Activation = "Click here to go to our order page: ";
		public const string HaveLicenseGroupHeaderLabel_Activation = "Activate with a product key";

		public const string HaveLicenseGroupSubtitleLabel_Activation =
			"If you have already purchased a license, check your email for the product key.";

		/// <summary>
		/// A trailing \n follows the contact sentence, which leaves an empty last line when the
		/// text is displayed.
		/// </summary>
		public const string TrialAlreadyBeenUsed_Activation = "Looks like you have already completed a trial of Lornetec.\n\nContact {{CONTACT_PLACEHORDER}} if you need a longer trial.\n";
		public const string BackgroundActivationFailedMessage = "Your product key doesn't match a valid license. Please check that it has been entered correctly.";

		public const string GenericErrorMsg_Activation =
			"If you have already purchased a license, check your email for the product key.";

		/// <summary>
		/// Blames the timeout on RAM and processing speed and has no slot for the actual time
		/// spent.
		/// </summary>
		public const string ProcessTimeoutRespondingErrorMsg =
			"The comparison has timed out.\n\nThis is most likely due to the documents being too long or complex. Lornetec is limited by your computer’s RAM capacity and processing speed.";

		public const string FilesNotReadyErrorMsg =
			"The comparison couldn't be launched because the documents are not yet ready. Please wait a few seconds, then try launching the comparison again.";

		public const string EmailNotValidErrorMsg =
			"The email address entered isn’t in a valid format. Please check that it was entered correctly.";

		/// <summary>
		/// General fallback error; like the access error below it, it points the user to the
		/// contact token.
		/// </summary>
		public const string UnknownErrorMsg =
			"An unknown error occurred. Please try again. If you are still experiencing issues, please contact {{CONTACT_PLACEHORDER}} for help.";

		public const string CantAccessTheFileErrorMsg =
			"The file couldn't be accessed. Please check that it is not open in another application. If you are still experiencing issues, please contact {{CONTACT_PLACEHORDER}} for help.";

		/// <summary>
		/// Export and save-side failures share one layout: a failure sentence, a blank line, then
		/// "contact us at" with a line break before the token.
		/// </summary>
		public const string ExportToPdfErrorMsg = "Export failed due to unknown reason.\n\nIf you are still experiencing issues, please contact us at\n{{CONTACT_PLACEHORDER}} for help.";
		/// <summary>
		/// The viewer and file manager crash texts are equal strings kept under two names, so each
		/// can be reworded on its own.
		/// </summary>
		public const string ViewerCrashErrorMsg = "Oops, something went wrong. Reload to try again.\n\nIf this issue persists, please contact {{CONTACT_PLACEHORDER}}.";
		public const string FileManagerCrashErrorMsg = "Oops, something went wrong. Reload to try again.\n\nIf this issue persists, please contact {{CONTACT_PLACEHORDER}}.";
		public const string SaveSideErrorMsg = "Save side failed due to unknown reason.\n\nIf you are still experiencing issues, please contact us at\n{{CONTACT_PLACEHORDER}} for help.";
		public const string CantSaveToLocation = "Sorry, we couldn't save the document to that location. Please choose another location.";
		/// <summary>
		/// Contains no option name, so the same text fits any locked setting.
		/// </summary>
		public const string GroupPolicyReadOnlySettingsMessage = "This option was set by your system administrator and can not be changed.";

		/// <summary>
		/// Separates its three sentences with \r\n and mentions a privacy policy without including
		/// a link in the text.
		/// </summary>
		public const string SettingsTelemetryTooltipMessage =
			"We gather telemetry data about your usage of the app.\r\nThis data helps us understand how the app is being used and identify areas for improvement.\r\nFor more information, please see our privacy policy";

		/// <summary>
		/// Both this and the save balloon invite a click to open the file location; only this one
		/// adds a completion sentence and a blank line.
		/// </summary>
		public const string ExportToPdfSuccessBalloonMessage = "Your export is complete. \n\nClick here to open the file location.";
		public const string SaveAsPdfSuccessBalloonMessage = "Click here to open the saved file location.";
		/// <summary>
		/// Escaped quotes put literal double quotes around Compatibility Mode, and the advice to
		/// upgrade to .docx ties this warning to Word documents.
		/// </summary>
		public const string LegacyDocumentWarning = "One or more documents are in an older format, which may limit comparison accuracy and cause false positives. \n\nFor better results, please update them to the latest .docx format and re-run the comparison. To upgrade: open the document in Word and check the Info tab for \"Compatibility Mode\"";
		/// <summary>
		/// Describes two dialogs in order: the first saves the selected output, the second asks for
		/// a document to relate to the saved one.
		/// </summary>
		public const string UploadFileAndMarkAsRelatedNotShowDialogAgainMessage = "Lornetec will show two dialog windows.\nThe fist one will save the selected output.\nIn the second one the app will ask for a document to relate it with the saved one.";
	}
}
