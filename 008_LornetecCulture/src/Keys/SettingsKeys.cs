/*
 * Holds the lookup keys for every piece of settings-screen text as compile-time string constants,
 * grouped by page and option. Every constant's value is the literal prefix "Settings." followed by
 * the field's own name, so each key is unique within the class and maps straight back to its
 * field. Most fields carry a CultureKey attribute tagging them with UsedIn.Settings and
 * Screen.Settings, and many pass a third free-text string describing where the text appears. A run
 * of Dms_ fields near the end has no attribute at all. The class has no state or methods, and
 * because the fields are const, each caller gets the value copied in when it is compiled, so a
 * changed value only reaches callers that are rebuilt.
 */
using System.Diagnostics.CodeAnalysis;
using Lornetec.Utilities.Core;

namespace Lornetec.Culture.Keys
{
    /// <summary>
    /// Set of culture keys relevant to the settings views only.
    /// </summary>
    public static class SettingsKeys
    {
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        [SuppressMessage("ReSharper", "InconsistentNaming", Justification = "InconsistentNaming is preferred in CultureKeys.")]
        public const string DefaultProfileName = "Settings.DefaultProfileName";

        /// <summary>
        /// When we're actively trying to download a version on the Settings "Check for Update" button.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string CheckForUpdateText_Updating = "Settings.CheckForUpdateText_Updating";

        /// <summary>
        /// One of three CheckForUpdateText_ keys, alongside _Updating above and _Default below, and
        /// the only one of the three without a summary. Nothing in this class ties a key to a
        /// button state; the three differ only in suffix, and the choice between them is made where
        /// the constants are read.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string CheckForUpdateText_Checking = "Settings.CheckForUpdateText_Checking";

        /// <summary>
        /// When first displaying the Settings "Check for Update" button, or when not displaying a message about the
        /// currect version having updated/downloading an update.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string CheckForUpdateText_Default = "Settings.CheckForUpdateText_Default";

        /// <summary>
        /// Not interchangeable with DefaultProfileName: the two names share the DefaultProfile stem
        /// and differ only in their last word, so swapping one for the other still compiles and
        /// only shows up as the wrong text.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string DefaultProfileMarker = "Settings.DefaultProfileMarker";

        /// <summary>
        /// Eleven Sidebar_ keys follow, from General through Viewer, one per sidebar entry name.
        /// Their order of declaration carries no meaning, because const fields have no order that
        /// code can depend on. Any order the sidebar shows comes from where the keys are used, not
        /// from this list.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Sidebar_General = "Settings.Sidebar_General";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Sidebar_Redline = "Settings.Sidebar_Redline";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Sidebar_SideBySide = "Settings.Sidebar_SideBySide";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Sidebar_OneClick = "Settings.Sidebar_OneClick";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Sidebar_AddIns = "Settings.Sidebar_AddIns";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Sidebar_Integrations = "Settings.Sidebar_Integrations";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Sidebar_Licensing = "Settings.Sidebar_Licensing";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Sidebar_Troubleshooting = "Settings.Sidebar_Troubleshooting";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Sidebar_Preview = "Settings.Sidebar_Preview";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Sidebar_Internal = "Settings.Sidebar_Internal";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Sidebar_Viewer = "Settings.Sidebar_Viewer";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Internal_Description = "Settings.Internal_Description";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string GroupPolicyReadOnlySettingsMessage = "Settings.GroupPolicyReadOnlySettingsMessage";

        /// <summary>
        /// From here many keys pass a third string to CultureKey besides UsedIn.Settings and
        /// Screen.Settings. It is free text describing where the text sits on screen, and the
        /// compiler never checks it against the field name or value. It therefore has to be kept in
        /// step by hand whenever a key is moved or given a new use.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Word compare view - Title for the compare page")]
        public const string Redline_Title = "Settings.Redline_Title";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Redline_Description = "Settings.Redline_Description";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Word compare view")]
        public const string Redline_ProfileLabel = "Settings.Redline_ProfileLabel";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Redline_SetAsDefault = "Settings.Redline_SetAsDefault";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Redline_DefaultProfileLockedTooltip = "Settings.Redline_DefaultProfileLockedTooltip";

        /// <summary>
        /// Both the button inline with the profile dropdown and the menu in the profile management dropdown should use
        /// "Add profile" we shouldn't use "new" again.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Redline_AddProfile = "Settings.Redline_AddProfile";

        /// <summary>
        /// Four Redline_Menu_ keys for the profile management menu: delete, rename, export and
        /// import. They sit beside Redline_AddProfile, whose summary asks that both add-profile
        /// entry points share that single key. There is no separate Redline_Menu_ entry for adding
        /// a profile.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Redline_Menu_DeleteProfile = "Settings.Redline_Menu_DeleteProfile";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Redline_Menu_RenameProfile = "Settings.Redline_Menu_RenameProfile";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Redline_Menu_ExportProfile = "Settings.Redline_Menu_ExportProfile";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Redline_Menu_ImportProfile = "Settings.Redline_Menu_ImportProfile";

        /// <summary>
        /// Troubleshooting_ keys run from here to Troubleshooting_Options: a title, a description,
        /// an actions header, and then buttons with their tooltips. Changing a value here changes
        /// the key string itself, so any text stored under the old string would no longer match it.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Troubleshooting_Title = "Settings.Troubleshooting_Title";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Troubleshooting_Description = "Settings.Troubleshooting_Description";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Troubleshooting settings Actions Header")]
        public const string Troubleshooting_Actions = "Settings.Troubleshooting_Actions";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Troubleshooting settings Email Logs button")]
        public const string Troubleshooting_EmailLogs = "Settings.Troubleshooting_EmailLogs";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Troubleshooting settings System Verification")]
        public const string Troubleshooting_SystemVerification = "Settings.Troubleshooting_SystemVerification";

        /// <summary>
        /// Label and tooltip keys come in pairs whose field names, and therefore whose values,
        /// differ only by the _Tooltip suffix. Keeping that suffix intact is what lets a reader
        /// pair them up, since nothing else links the two constants.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Troubleshooting settings System Verification Tooltip")]
        public const string Troubleshooting_SystemVerification_Tooltip = "Settings.Troubleshooting_SystemVerification_Tooltip";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Troubleshooting settings File Obfuscator button")]
        public const string Troubleshooting_FileObfuscator = "Settings.Troubleshooting_FileObfuscator";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Troubleshooting settings Verify Addin certificate button")]
        public const string Troubleshooting_VerifyAddinCert = "Settings.Troubleshooting_VerifyAddinCert";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Troubleshooting settings Verify Addin certificate tooltip")]
        public const string Troubleshooting_VerifyAddinCert_Tooltip = "Settings.Troubleshooting_VerifyAddinCert_Tooltip";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Troubleshooting settings Clear Addin cache button")]
        public const string Troubleshooting_ClearAddinCache = "Settings.Troubleshooting_ClearAddinCache";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Troubleshooting settings Clear Addin cache tooltip")]
        public const string Troubleshooting_ClearAddinCache_Tooltip = "Settings.Troubleshooting_ClearAddinCache_Tooltip";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Troubleshooting_Options = "Settings.Troubleshooting_Options";

        /// <summary>
        /// Internal_ keys from here on are grouped by a second name segment: ReleaseChannels, Dms,
        /// Comparison, WebBundle and Theme. The value repeats that segment, so the section a key
        /// belongs to can be read from the string alone.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Internal_ReleaseChannels_Header = "Settings.Internal_ReleaseChannels_Header";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Internal_ReleaseChannels_SwitchChannel = "Settings.Internal_ReleaseChannels_SwitchChannel";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Internal_ReleaseChannels_SwitchChannel_Tooltip = "Settings.Internal_ReleaseChannels_SwitchChannel_Tooltip";

        /// <summary>
        /// Internal_Dms_ keys belong to the internal page and have different values from the Dms_
        /// keys in the DMS Settings region further down, so a key from one set never resolves to
        /// the other.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Internal_Dms_Header = "Settings.Internal_Dms_Header";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Internal_Dms_ImanagePersistentSession = "Settings.Internal_Dms_ImanagePersistentSession";
        
        #region Web Bundles
        /// <summary>
        /// The Web Bundles region also encloses the three Internal_Comparison_ keys. #region
        /// markers only fold text in the editor and change neither the values nor the attributes of
        /// anything inside them.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Internal_Comparison_Header = "Settings.Internal_Comparison_Header";

        /// <summary>
        /// Separate from Redline_CompareFootnoteNumbering_Label in the comparison options group.
        /// The two keys have different values and are not interchangeable.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Internal_Comparison_CompareFootnoteNumbering = "Settings.Internal_Comparison_CompareFootnoteNumbering";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Internal_Comparison_SuppressCellRevisionMarkers = "Settings.Internal_Comparison_SuppressCellRevisionMarkers";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Internal_WebBundle_Header = "Settings.Internal_WebBundle_Header";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Internal_WebBundle_Description = "Settings.Internal_WebBundle_Description";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Internal_WebBundle_UseLocalBundleServer = "Settings.Internal_WebBundle_UseLocalBundleServer";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Internal_WebBundle_EnableLanguageSelector = "Settings.Internal_WebBundle_EnableLanguageSelector";
        #endregion Web Bundles

        #region Theme Key
        /// <summary>
        /// Five Internal_Theme_ keys: a header, the colour scheme label, a change-theme tooltip,
        /// and two scheme names, Blue and Green. Adding a scheme means a new constant whose value
        /// is "Settings.Internal_Theme_" plus its name, with the same attribute as its neighbours.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Internal, color scheme dropdown for theme, demo line")]
        public const string Internal_Theme_Header = "Settings.Internal_Theme_Header";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Internal, color scheme dropdown for theme")]
        public const string Internal_Theme_ColorScheme = "Settings.Internal_Theme_ColorScheme";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Internal_Theme_ChangeTheme_Tooltip = "Settings.Internal_Theme_ChangeTheme_Tooltip";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Internal, color scheme dropdown for theme")]
        public const string Internal_Theme_Blue = "Settings.Internal_Theme_Blue";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Internal, color scheme dropdown for theme")]
        public const string Internal_Theme_Green = "Settings.Internal_Theme_Green";
        #endregion Theme Key

        // Redline Settings - Profile Settings
        #region RedlineSettings
        #region Text Options
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, word compare view, text options")]
        public const string Redline_Text_Color = "Settings.Redline_Text_Color";
        /// <summary>
        /// Together with Redline_Text_Color just above, these keys name the formatting choices for
        /// redline text: decoration, emphasis, bold, italic, single and double underline, single
        /// and double strikethrough, and highlight. All pass the same description string, so only
        /// the field name tells them apart.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, word compare view, text options")]
        public const string Redline_Text_TextDecoration = "Settings.Redline_Text_TextDecoration";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, word compare view, text options")]
        public const string Redline_Text_Emphasis = "Settings.Redline_Text_Emphasis";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, word compare view, text options")]
        public const string Redline_Text_Bold = "Settings.Redline_Text_Bold";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, word compare view, text options")]
        public const string Redline_Text_Italic = "Settings.Redline_Text_Italic";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, word compare view, text options")]
        public const string Redline_Text_Underline = "Settings.Redline_Text_Underline";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, word compare view, text options")]
        public const string Redline_Text_DoubleUnderline = "Settings.Redline_Text_DoubleUnderline";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, word compare view, text options")]
        public const string Redline_Text_Strikethrough = "Settings.Redline_Text_Strikethrough";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, word compare view, text options")]
        public const string Redline_Text_DoubleStrikethrough = "Settings.Redline_Text_DoubleStrikethrough";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, word compare view, text options")]
        public const string Redline_Text_Highlight = "Settings.Redline_Text_Highlight";
        /// <summary>
        /// Uses the Redline_Highlight_ prefix rather than Redline_Text_, although it is declared
        /// among the text options. A key's value follows its field name, not the region it sits in.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, word compare view, text options")]
        public const string Redline_Highlight_None = "Settings.Redline_Highlight_None";
        #endregion
        #region Markup Options
        /// <summary>
        /// Redline_Markup_Schema opens the markup options group. The keys below fall into three
        /// sets: sample preview text with a Sample_ infix, option labels, and dropdown choices
        /// under Redline_CellChanges_ and Redline_RevisedLine_.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, word compare view, markup options")]
        public const string Redline_Markup_Schema = "Settings.Redline_Markup_Schema";
        /// <summary>
        /// Redline_Markup_Sample_ keys hold pieces of sample text for the markup preview, according
        /// to their descriptions: an example replacement, deleted, inserted, "and", move-to,
        /// move-from and an example move. How the pieces are put together is decided where they are
        /// read, not here.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, word compare view, markup options sample emxample replacement text")]
        public const string Redline_Markup_Sample_Example_Replacement = "Settings.Redline_Markup_Sample_Example_Replacement";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, word compare view, markup options sample deleted text")]
        public const string Redline_Markup_Sample_Deleted = "Settings.Redline_Markup_Sample_Deleted";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, word compare view, markup options sample inserted text")]
        public const string Redline_Markup_Sample_Inserted = "Settings.Redline_Markup_Sample_Inserted";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, word compare view, markup options sample and text")]
        public const string Redline_Markup_Sample_And = "Settings.Redline_Markup_Sample_And";
        /// <summary>
        /// Not the same key as Redline_Markup_MoveTo further down. The Sample_ infix separates
        /// preview text from option labels, and the values differ in the same way.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, word compare view, markup options moveto")]
        public const string Redline_Markup_Sample_MoveTo = "Settings.Redline_Markup_Sample_MoveTo";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, word compare view, markup options movefrom")]
        public const string Redline_Markup_Sample_MoveFrom = "Settings.Redline_Markup_Sample_MoveFrom";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, word compare view, markup options move text")]
        public const string Redline_Markup_Sample_Example_Move = "Settings.Redline_Markup_Sample_Example_Move";
        /// <summary>
        /// Option labels for the markup group: Insertion, Deletion, MoveFrom, MoveTo, CellChanges
        /// and RevisedLines. CellChanges and RevisedLines each have a dropdown set of their own,
        /// declared just below under different prefixes.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, word compare view, markup options insertion")]
        public const string Redline_Markup_Insertion = "Settings.Redline_Markup_Insertion";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, word compare view, markup options deletion")]
        public const string Redline_Markup_Deletion = "Settings.Redline_Markup_Deletion";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, word compare view, markup options move from")]
        public const string Redline_Markup_MoveFrom = "Settings.Redline_Markup_MoveFrom";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, word compare view, markup options move to")]
        public const string Redline_Markup_MoveTo = "Settings.Redline_Markup_MoveTo";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, word compare view, markup options tables and pps")]
        public const string Redline_Markup_CellChanges = "Settings.Redline_Markup_CellChanges";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, word compare view, markup options drop down for revised line")]
        public const string Redline_Markup_RevisedLines = "Settings.Redline_Markup_RevisedLines";
        /// <summary>
        /// Four Redline_CellChanges_ dropdown options, Inserted, Merged, Deleted and Split, for the
        /// setting labelled by Redline_Markup_CellChanges. The prefix differs from that label's, so
        /// a search on the label's name will not find these options.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, word compare view, markup options drop down options for cell insertion")]
        public const string Redline_CellChanges_Inserted = "Settings.Redline_CellChanges_Inserted";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, word compare view, markup options drop down options for cell merge")]
        public const string Redline_CellChanges_Merged = "Settings.Redline_CellChanges_Merged";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, word compare view, markup options drop down options for cell deleted")]
        public const string Redline_CellChanges_Deleted = "Settings.Redline_CellChanges_Deleted";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, word compare view, markup options drop down options for cell split")]
        public const string Redline_CellChanges_Split = "Settings.Redline_CellChanges_Split";
        /// <summary>
        /// Redline_RevisedLine_ keys: a ShowLocation label and three location options, None, Left
        /// and Right. They belong to the revised-lines dropdown labelled by
        /// Redline_Markup_RevisedLines.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, word compare view, markup options show location in revised lines")]
        public const string Redline_RevisedLine_ShowLocation = "Settings.Redline_RevisedLine_ShowLocation";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, word compare view, markup options revised line loc option")]
        public const string Redline_RevisedLine_None = "Settings.Redline_RevisedLine_None";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, word compare view, markup options revised line loc option left")]
        public const string Redline_RevisedLine_Left = "Settings.Redline_RevisedLine_Left";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, word compare view, markup options revised line loc option right")]
        public const string Redline_RevisedLine_Right = "Settings.Redline_RevisedLine_Right";
        #endregion
        #endregion RedlineSettings

        #region OneClick Settings
        /// <summary>
        /// OneClick_Title and OneClick_Description are the page caption. The numbered step keys for
        /// the same page sit further down in the View: One Click region, with the same OneClick_
        /// prefix.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string OneClick_Title = "Settings.OneClick_Title";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string OneClick_Description = "Settings.OneClick_Description";
        #endregion

        #region Preview Settings
        /// <summary>
        /// Preview_Title and Preview_Description form the caption of the preview page. More
        /// Preview_ keys follow in a second region of the same name, and Preview_MultiLangSupport
        /// sits near the end of the class outside either region.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Preview")]
        public const string Preview_Title = "Settings.Preview_Title";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Preview")]
        public const string Preview_Description = "Settings.Preview_Description";
        #endregion

        #region Preview Settings
        /// <summary>
        /// A second region with the same Preview Settings name as the one above. Region names need
        /// not be unique, and these keys use the same Preview_ prefix.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Preview_Options = "Settings.Preview_Options";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Preview")]
        public const string Preview_SmartFileOrdering = "Settings.Preview_SmartFileOrdering";

        /// <summary>
        /// The _Description suffix pairs this key with Preview_SmartFileOrdering.
        /// General_SmartFileOrdering near the end of the class is a different key with a different
        /// value.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Preview")]
        public const string Preview_SmartFileOrdering_Description = "Settings.Preview_SmartFileOrdering_Description";
        #endregion

        #region General Settings
        /// <summary>
        /// Opens the General Settings region. That region does not close until after the dropdown
        /// options, so it also holds the Redline view, Word, Excel, PDF tuning, export, PowerPoint,
        /// comparison option and styling keys.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string General_PdfToDocxEngine = "Settings.General_PdfToDocxEngine";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string General_PreserveWordCommentsInPdfConversion = "Settings.General_PreserveWordCommentsInPdfConversion";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string General_PdfToDocxEngine_Tooltip_Enabled = "Settings.General_PdfToDocxEngine_Tooltip_Enabled";

        /// <summary>
        /// Default and Internal are the two PdfToDocxEngine options declared here. A third option
        /// key with the same General_PdfToDocxEngine_ prefix is declared near the end of the class,
        /// so all three must be found by prefix rather than by position.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string General_PdfToDocxEngine_Default = "Settings.General_PdfToDocxEngine_Default";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string General_PdfToDocxEngine_Internal = "Settings.General_PdfToDocxEngine_Internal";

        /// <summary>
        /// Has no section prefix, so its value is just "Settings.ConfiguredByAdmin", unlike the
        /// prefixed keys around it.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string ConfiguredByAdmin = "Settings.ConfiguredByAdmin";

        #region Redline View Settings
        /// <summary>
        /// Redline_General_Title and Redline_OutputFilename make up the small Redline View Settings
        /// sub-region. The Redline_ prefix is shared with the Word, Excel and PowerPoint keys that
        /// follow.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline View Setting General")]
        public const string Redline_General_Title = "Settings.Redline_General_Title";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Output Filename")]
        public const string Redline_OutputFilename = "Settings.Redline_OutputFilename";
        #endregion Redline View Settings

        #region Word Settings
        /// <summary>
        /// Apart from Redline_Word_Title, the keys in this sub-region have no Word segment in their
        /// names. A key such as Redline_CaseInsensitive therefore reads as a general redline key,
        /// and only its description argument marks it as belonging here.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Word Settings General")]
        public const string Redline_Word_Title = "Settings.Redline_Word_Title";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: compare options")]
        public const string Redline_ComparisonOptions = "Settings.Redline_ComparisonOptions";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: show changes in elements")]
        public const string Redline_ShowChangesInElements = "Settings.Redline_ShowChangesInElements";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: styles")]
        public const string Redline_Styles = "Settings.Redline_Styles";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: detect moved text")]
        public const string Redline_DetectMovedText = "Settings.Redline_DetectMovedText";
        
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: detect moves into large edits")]
        public const string Redline_DetectMovesIntoLargerEdits = "Settings.Redline_DetectMovesIntoLargerEdits";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: case insensitive")]
        public const string Redline_CaseInsensitive = "Settings.Redline_CaseInsensitive";
        
        /// <summary>
        /// The choices for this setting are Redline_ComparisonResolution_CharacterLevel and
        /// _WordLevel in the dropdown region below. Their names extend this one with an underscore
        /// suffix.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: comparison resolution")]
        public const string Redline_ComparisonResolution = "Settings.Redline_ComparisonResolution";

        /// <summary>
        /// The choices for this setting are the five Redline_CommentOption_ keys in the dropdown
        /// region. Their prefix is singular, while this label's name is plural.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: comment options")]
        public const string Redline_CommentOptions = "Settings.Redline_CommentOptions";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: preserve accepted comments")]
        public const string Redline_PreserveAcceptedComments = "Settings.Redline_PreserveAcceptedComments";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: flatten dynamic content")]
        public const string Redline_FlattenDynamicContent = "Settings.Redline_FlattenDynamicContent";
        
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: ignore quotation marks")]
        public const string Redline_IgnoreQuotationMarks = "Settings.Redline_IgnoreQuotationMarks";
        
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: ignore whitespace changes")]
        public const string Redline_IgnoreWhitespaceChanges = "Settings.Redline_IgnoreWhitespaceChanges";

        /// <summary>
        /// Label and tooltip pair. The tooltip's field name is the label's plus _Tooltip, and the
        /// value follows the same rule.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: ignore headers/footers that contain changed pages")]
        public const string Redline_IgnoreHeadersFootersChangedPages = "Settings.Redline_IgnoreHeadersFootersChangedPages";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: tooltip text for ignore headers/footers that contain changed pages")]
        public const string Redline_IgnoreHeadersFootersChangedPages_Tooltip = "Settings.Redline_IgnoreHeadersFootersChangedPages_Tooltip";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: show comments in three pane view")]
        public const string Redline_ThreePaneShowComments = "Settings.Redline_ThreePaneShowComments";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: tooltip text for show comments in three pane view")]
        public const string Redline_ThreePaneShowComments_Tooltip = "Settings.Redline_ThreePaneShowComments_Tooltip";

        /// <summary>
        /// The choices for this setting are the four Redline_SummaryPage_ keys in the dropdown
        /// region below. Their names do not repeat this label's name.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: default summary page placement")]
        public const string Redline_DefaultSummaryPagePlacement = "Settings.Redline_DefaultSummaryPagePlacement";
        
        /// <summary>
        /// The choices for this setting are Redline_DefaultViewMode_Inline and _ThreePane in the
        /// dropdown region. Both extend this key's name with a suffix.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: default view mode")]
        public const string Redline_DefaultViewMode = "Settings.Redline_DefaultViewMode";

        /// <summary>
        /// The choices for this setting use the Redline_WordTrackChanges_ prefix rather than this
        /// label's name, so a search on Redline_TrackedChangesAuthor will not find them.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: tracked changes author")]
        public const string Redline_TrackedChangesAuthor = "Settings.Redline_TrackedChangesAuthor";
        
        /// <summary>
        /// The six Redline_DefaultAuthor_ option keys in the dropdown region extend this name. So
        /// does Redline_DefaultAuthor_Tooltip just below, so the prefix alone does not mark a key
        /// as an option.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: default author")]
        public const string Redline_DefaultAuthor = "Settings.Redline_DefaultAuthor";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: tooltip text for default author")]
        public const string Redline_DefaultAuthor_Tooltip = "Settings.Redline_DefaultAuthor_Tooltip";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: show author in new window")]
        public const string Redline_ShowAuthorInNewWindow = "Settings.Redline_ShowAuthorInNewWindow";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: direct tracked changes output")]
        public const string Redline_DirectTrackedChangesOutput = "Settings.Redline_DirectTrackedChangesOutput";

        /// <summary>
        /// Label and tooltip pair for the generated-output setting. The tooltip key is the label
        /// key plus _Tooltip.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: default action for generated output")]
        public const string Redline_DefaultActionForGeneratedOutput = "Settings.Redline_DefaultActionForGeneratedOutput";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: tooltip text for default action for generated output")]
        public const string Redline_DefaultActionForGeneratedOutput_Tooltip = "Settings.Redline_DefaultActionForGeneratedOutput_Tooltip";

        #endregion Word Settings

        #region Excel Settings
        /// <summary>
        /// Excel sub-region: a title and six setting labels. The compare type choices are the
        /// Redline_ExcelCompare_ keys in the dropdown region below.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Excel Settings general")]
        public const string Redline_Excel_Title = "Settings.Redline_Excel_Title";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Excel: compare type")]
        public const string Redline_CompareType = "Settings.Redline_CompareType";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Excel: detect row edits")]
        public const string Redline_DetectRowEdits = "Settings.Redline_DetectRowEdits";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Excel: detect column edits")]
        public const string Redline_DetectColumnEdits = "Settings.Redline_DetectColumnEdits";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Excel: show unchanged greyscale")]
        public const string Redline_ShowUnchangedGreyscale = "Settings.Redline_ShowUnchangedGreyscale";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Excel: show formula change notes")]
        public const string Redline_ShowFormulaChangeNotes = "Settings.Redline_ShowFormulaChangeNotes";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Excel: limit changes per sheet")]
        public const string Redline_LimitChangesPerSheet = "Settings.Redline_LimitChangesPerSheet";
        #endregion Excel Settings

        #region PDF Tuning
        /// <summary>
        /// PDF tuning holds a title and a _Label/_Tooltip pair. The field stem StripPdfLineNumbers
        /// is what makes up the key value, whatever the description text says.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, PDF Tuning")]
        public const string Redline_PdfTuning_Title = "Settings.Redline_PdfTuning_Title";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Normalize line numbers option")]
        public const string Redline_StripPdfLineNumbers_Label = "Settings.Redline_StripPdfLineNumbers_Label";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Normalize line numbers option tooltip")]
        public const string Redline_StripPdfLineNumbers_Tooltip = "Settings.Redline_StripPdfLineNumbers_Tooltip";
        #endregion PDF Tuning

        #region Export Options
        /// <summary>
        /// Export options: a header and a _Label/_Tooltip pair for the change report setting.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Export Options")]
        public const string Redline_ExportOptions = "Settings.Redline_ExportOptions";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Generate change report")]
        public const string Redline_ShowChangesReport_Label = "Settings.Redline_ShowChangesReport_Label";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Generate change report tooltip text")]
        public const string Redline_ShowChangesReport_Tooltip = "Settings.Redline_ShowChangesReport_Tooltip";
        #endregion Export Options

        #region PowerPoint Settings
        /// <summary>
        /// PowerPoint keys here use the Redline_PowerPoint_ prefix. The per-element comparison
        /// toggles further down use Redline_Ppt_ instead, so both prefixes are needed to find every
        /// PowerPoint key.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, PowerPoint General")]
        public const string Redline_PowerPoint_Title = "Settings.Redline_PowerPoint_Title";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, PowerPoint show chnages in elements")]
        public const string Redline_PowerPoint_ShowChangesInElements = "Settings.Redline_PowerPoint_ShowChangesInElements";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, PowerPoint show unchanged text only")]
        public const string Redline_PowerPoint_ShowUnchangedGreyscale = "Settings.Redline_PowerPoint_ShowUnchangedGreyscale";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, PowerPoint show unchanged text only tooltip")]
        public const string Redline_PowerPoint_ShowUnchangedGreyscale_Tooltip = "Settings.Redline_PowerPoint_ShowUnchangedGreyscale_Tooltip";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, PowerPoint rearrange overlapping edits")]
        public const string Redline_PowerPoint_RearrangeOverlappingEdits = "Settings.Redline_PowerPoint_RearrangeOverlappingEdits";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, PowerPoint rearrange overlapping edits tooltip")]
        public const string Redline_PowerPoint_RearrangeOverlappingEdits_Tooltip = "Settings.Redline_PowerPoint_RearrangeOverlappingEdits_Tooltip";

        /// <summary>
        /// This tooltip is declared before its label, the reverse of the other pairs. The order of
        /// const fields changes nothing, and the pair is still joined only by the _Tooltip suffix.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, PowerPoint show moves tooltip")]
        public const string Redline_PowerPoint_ShowShapeMoves_Tooltip = "Settings.Redline_PowerPoint_ShowShapeMoves_Tooltip";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, PowerPoint show moves")]
        public const string Redline_PowerPoint_ShowShapeMoves = "Settings.Redline_PowerPoint_ShowShapeMoves";

        #endregion PowerPoint Settings

        #region Comparison Options

        /// <summary>
        /// Thirteen comparison options follow, each declared as a _Label and _Tooltip pair back to
        /// back, from BulletsAndNumberings through HiddenText. Adding an option means adding both
        /// constants so that the pair stays complete.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Comparison Option: compare bullets and numberings")]
        public const string Redline_CompareBulletsAndNumberings_Label = "Settings.Redline_CompareBulletsAndNumberings_Label";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Comparison Option: compare bullets and numberings tooltip")]
        public const string Redline_CompareBulletsAndNumberings_Tooltip = "Settings.Redline_CompareBulletsAndNumberings_Tooltip";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Comparison Option: compare tables of contents")]
        public const string Redline_CompareTablesOfContents_Label = "Settings.Redline_CompareTablesOfContents_Label";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Comparison Option: compare tables of contents tooltip")]
        public const string Redline_CompareTablesOfContents_Tooltip = "Settings.Redline_CompareTablesOfContents_Tooltip";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Comparison Option: compare images")]
        public const string Redline_CompareImages_Label = "Settings.Redline_CompareImages_Label";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Comparison Option: compare images tooltip")]
        public const string Redline_CompareImages_Tooltip = "Settings.Redline_CompareImages_Tooltip";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Comparison Option: compare textboxes")]
        public const string Redline_CompareTextBoxes_Label = "Settings.Redline_CompareTextBoxes_Label";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Comparison Option: compare textboxes tooltip")]
        public const string Redline_CompareTextBoxes_Tooltip = "Settings.Redline_CompareTextBoxes_Tooltip";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Comparison Option: compare headers")]
        public const string Redline_CompareHeaders_Label = "Settings.Redline_CompareHeaders_Label";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Comparison Option: compare headers tooltip")]
        public const string Redline_CompareHeaders_Tooltip = "Settings.Redline_CompareHeaders_Tooltip";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Comparison Option: compare footers")]
        public const string Redline_CompareFooters_Label = "Settings.Redline_CompareFooters_Label";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Comparison Option: compare footers tooltip")]
        public const string Redline_CompareFooters_Tooltip = "Settings.Redline_CompareFooters_Tooltip";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Comparison Option: compare footnote and endnotes")]
        public const string Redline_CompareFootnotesAndEndnotes_Label = "Settings.Redline_CompareFootnotesAndEndnotes_Label";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Comparison Option: compare footnote and endnotes tooltip")]
        public const string Redline_CompareFootnotesAndEndnotes_Tooltip = "Settings.Redline_CompareFootnotesAndEndnotes_Tooltip";

        /// <summary>
        /// Separate from Internal_Comparison_CompareFootnoteNumbering on the internal page. The two
        /// keys have different values and are not interchangeable.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Comparison Option: compare footnote and endnote numbering")]
        public const string Redline_CompareFootnoteNumbering_Label = "Settings.Redline_CompareFootnoteNumbering_Label";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Comparison Option: compare footnote and endnote numbering tooltip")]
        public const string Redline_CompareFootnoteNumbering_Tooltip = "Settings.Redline_CompareFootnoteNumbering_Tooltip";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Comparison Option: compare tables")]
        public const string Redline_CompareTables_Label = "Settings.Redline_CompareTables_Label";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Comparison Option: compare tables tooltip")]
        public const string Redline_CompareTables_Tooltip = "Settings.Redline_CompareTables_Tooltip";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Comparison Option: compare watermarks")]
        public const string Redline_CompareWatermarks_Label = "Settings.Redline_CompareWatermarks_Label";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Comparison Option: compare watermarks tooltip")]
        public const string Redline_CompareWatermarks_Tooltip = "Settings.Redline_CompareWatermarks_Tooltip";

        /// <summary>
        /// The description strings on this pair are free text that the compiler never checks. The
        /// key value comes from the field name CompareMathEquations alone.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Comparison Option: compare watermarks")]
        public const string Redline_CompareMathEquations_Label = "Settings.Redline_CompareMathEquations_Label";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Comparison Option: compare watermarks tooltip")]
        public const string Redline_CompareMathEquations_Tooltip = "Settings.Redline_CompareMathEquations_Tooltip";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Comparison Option: compare cover page")]
        public const string Redline_CompareCoverPage_Label = "Settings.Redline_CompareCoverPage_Label";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Comparison Option: compare cover page tooltip")]
        public const string Redline_CompareCoverPage_Tooltip = "Settings.Redline_CompareCoverPage_Tooltip";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Comparison Option: compare hidden text")]
        public const string Redline_CompareHiddenText_Label = "Settings.Redline_CompareHiddenText_Label";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Comparison Option: compare hidden text tooltip")]
        public const string Redline_CompareHiddenText_Tooltip = "Settings.Redline_CompareHiddenText_Tooltip";

        #endregion Comparison Options

        #region Styling Options
        /// <summary>
        /// Four styling options, TextStyling, FontChanges, LayoutChanges and Miscellaneous, each a
        /// _Label/_Tooltip pair under the Redline_Styling_ prefix.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Styling Option: show text styling")]
        public const string Redline_Styling_TextStyling_Label = "Settings.Redline_Styling_TextStyling_Label";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Styling Option: show text styling tooltip")]
        public const string Redline_Styling_TextStyling_Tooltip = "Settings.Redline_Styling_TextStyling_Tooltip";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Styling Option: show font format changes")]
        public const string Redline_Styling_FontChanges_Label = "Settings.Redline_Styling_FontChanges_Label";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Styling Option: show font format changes tooltip")]
        public const string Redline_Styling_FontChanges_Tooltip = "Settings.Redline_Styling_FontChanges_Tooltip";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Styling Option: show paragraph and section formatting changes")]
        public const string Redline_Styling_LayoutChanges_Label = "Settings.Redline_Styling_LayoutChanges_Label";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Styling Option: show paragraph and section formatting changes tooltip")]
        public const string Redline_Styling_LayoutChanges_Tooltip = "Settings.Redline_Styling_LayoutChanges_Tooltip";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Styling Option: show miscellaneous changes")]
        public const string Redline_Styling_Miscellaneous_Label = "Settings.Redline_Styling_Miscellaneous_Label";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Styling Option: show miscellaneous changes tooltip")]
        public const string Redline_Styling_Miscellaneous_Tooltip = "Settings.Redline_Styling_Miscellaneous_Tooltip";

        /// <summary>
        /// Ten Redline_Ppt_ pairs follow, from CompareText to CompareTextStyles. Four of them,
        /// MasterSlide, Charts, Comments and TextStyles, are followed by a third key that switches
        /// to the Redline_PowerPoint_NotSupported_ prefix.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Styling Option: compare text")]
        public const string Redline_Ppt_CompareText_Label = "Settings.Redline_Ppt_CompareText_Label";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Styling Option: compare text tooltip")]
        public const string Redline_Ppt_CompareText_Tooltip = "Settings.Redline_Ppt_CompareText_Tooltip";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Styling Option: compare tables")]
        public const string Redline_Ppt_CompareTables_Label = "Settings.Redline_Ppt_CompareTables_Label";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Styling Option: compare tables tooltip")]
        public const string Redline_Ppt_CompareTables_Tooltip = "Settings.Redline_Ppt_CompareTables_Tooltip";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Styling Option: compare images")]
        public const string Redline_Ppt_CompareImages_Label = "Settings.Redline_Ppt_CompareImages_Label";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Styling Option: compare images tooltip")]
        public const string Redline_Ppt_CompareImages_Tooltip = "Settings.Redline_Ppt_CompareImages_Tooltip";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Styling Option: compare speaker notes")]
        public const string Redline_Ppt_CompareSpeakerNotes_Label = "Settings.Redline_Ppt_CompareSpeakerNotes_Label";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Styling Option: compare speaker notes tooltip")]
        public const string Redline_Ppt_CompareSpeakerNotes_Tooltip = "Settings.Redline_Ppt_CompareSpeakerNotes_Tooltip";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Styling Option: compare slide numbers")]
        public const string Redline_Ppt_CompareSlideNumbers_Label = "Settings.Redline_Ppt_CompareSlideNumbers_Label";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Styling Option: compare slide numbers tooltip")]
        public const string Redline_Ppt_CompareSlideNumbers_Tooltip = "Settings.Redline_Ppt_CompareSlideNumbers_Tooltip";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Styling Option: compare group shapes")]
        public const string Redline_Ppt_CompareGroupShapes_Label = "Settings.Redline_Ppt_CompareGroupShapes_Label";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Styling Option: compare group shapes tooltip")]
        public const string Redline_Ppt_CompareGroupShapes_Tooltip = "Settings.Redline_Ppt_CompareGroupShapes_Tooltip";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Styling Option: compare master slide")]
        public const string Redline_Ppt_CompareMasterSlide_Label = "Settings.Redline_Ppt_CompareMasterSlide_Label";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Styling Option: compare master slide tooltip")]
        public const string Redline_Ppt_CompareMasterSlide_Tooltip = "Settings.Redline_Ppt_CompareMasterSlide_Tooltip";
        /// <summary>
        /// The not-supported text for master slides is the third key of its group. Because it uses
        /// the Redline_PowerPoint_ prefix, a search for Redline_Ppt_CompareMasterSlide finds only
        /// two of the three.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Styling Option: compare master slide not supported label")]
        public const string Redline_PowerPoint_NotSupported_MasterSlide = "Settings.Redline_PowerPoint_NotSupported_MasterSlide";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Styling Option: compare charts")]
        public const string Redline_Ppt_CompareCharts_Label = "Settings.Redline_Ppt_CompareCharts_Label";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Styling Option: compare charts tooltip")]
        public const string Redline_Ppt_CompareCharts_Tooltip = "Settings.Redline_Ppt_CompareCharts_Tooltip";
        /// <summary>
        /// Third key of the charts group, declared the same way as the master slide one above: a
        /// separate prefix and its own attribute description.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Styling Option: compare charts not supported label")]
        public const string Redline_PowerPoint_NotSupported_Charts = "Settings.Redline_PowerPoint_NotSupported_Charts";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Styling Option: compare comments")]
        public const string Redline_Ppt_CompareComments_Label = "Settings.Redline_Ppt_CompareComments_Label";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Styling Option: compare comments tooltip")]
        public const string Redline_Ppt_CompareComments_Tooltip = "Settings.Redline_Ppt_CompareComments_Tooltip";
        /// <summary>
        /// Third key of the comments group. It follows the same Redline_PowerPoint_NotSupported_
        /// naming as the master slide and charts keys.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Styling Option: compare comments not supported label")]
        public const string Redline_PowerPoint_NotSupported_Comments = "Settings.Redline_PowerPoint_NotSupported_Comments";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Styling Option: compare text styles")]
        public const string Redline_Ppt_CompareTextStyles_Label = "Settings.Redline_Ppt_CompareTextStyles_Label";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Styling Option: compare text styles tooltip")]
        public const string Redline_Ppt_CompareTextStyles_Tooltip = "Settings.Redline_Ppt_CompareTextStyles_Tooltip";
        /// <summary>
        /// This not-supported key ends in TextStyling, while the pair above it ends in TextStyles.
        /// The names are matched only by a reader, so a search has to cover both spellings.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Styling Option: compare text styles not supported label")]
        public const string Redline_PowerPoint_NotSupported_TextStyling = "Settings.Redline_PowerPoint_NotSupported_TextStyling";

        #endregion Styling Options

        #region Drop down options
        // Dropdown for Redline Word: Comparision Resolution, assuming that strings won't contain weird characters
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: comparison resolution dropdown options")]
        public const string Redline_ComparisonResolution_CharacterLevel = "Settings.Redline_ComparisonResolution_CharacterLevel";
        /// <summary>
        /// Second of the two comparison resolution choices. Both extend the
        /// Redline_ComparisonResolution key with an underscore suffix, which carries through into
        /// the value.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: comparison resolution dropdown options")]
        public const string Redline_ComparisonResolution_WordLevel = "Settings.Redline_ComparisonResolution_WordLevel";

        // Dropdown for Redline Word: Comment Options
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: comment optrion dropdown options")]
        public const string Redline_CommentOption_CompareComments = "Settings.Redline_CommentOption_CompareComments";
        /// <summary>
        /// Second of five Redline_CommentOption_ choices, declared in the order CompareComments,
        /// ShowOriginalAndModified, ShowOriginal, ShowModified and HideAll. They share one
        /// description string.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: comment optrion dropdown options")]
        public const string Redline_CommentOption_ShowOriginalAndModified = "Settings.Redline_CommentOption_ShowOriginalAndModified";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: comment optrion dropdown options")]
        public const string Redline_CommentOption_ShowOriginal = "Settings.Redline_CommentOption_ShowOriginal";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: comment optrion dropdown options")]
        public const string Redline_CommentOption_ShowModified = "Settings.Redline_CommentOption_ShowModified";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: comment optrion dropdown options")]
        public const string Redline_CommentOption_HideAll = "Settings.Redline_CommentOption_HideAll";

        // Dropdown for Redline Word: Summary Page Placement
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: summary page placement dropdown options")]
        public const string Redline_SummaryPage_Skipped = "Settings.Redline_SummaryPage_Skipped";
        /// <summary>
        /// Second of four Redline_SummaryPage_ choices: Skipped, Start, End and Both. All four
        /// share one description string, so only the field name tells them apart.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: summary page placement dropdown options")]
        public const string Redline_SummaryPage_Start = "Settings.Redline_SummaryPage_Start";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: summary page placement dropdown options")]
        public const string Redline_SummaryPage_End = "Settings.Redline_SummaryPage_End";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: summary page placement dropdown options")]
        public const string Redline_SummaryPage_Both = "Settings.Redline_SummaryPage_Both";

        // Dropdown for Redline Word: Comparison Options, Default View mode
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: comparison options: default view mode dropdown options")]
        public const string Redline_DefaultViewMode_Inline = "Settings.Redline_DefaultViewMode_Inline";
        /// <summary>
        /// Second of two view mode choices, after Inline. Both extend Redline_DefaultViewMode with
        /// a suffix.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: comparison options: default view mode dropdown options")]
        public const string Redline_DefaultViewMode_ThreePane = "Settings.Redline_DefaultViewMode_ThreePane";

        // Dropdown for Redline Word: Tracked Changes Author
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: tracked changes author")]
        public const string Redline_WordTrackChanges_AlwaysAsk = "Settings.Redline_WordTrackChanges_AlwaysAsk";

        /// <summary>
        /// Second of three tracked-changes author choices: AlwaysAsk, Open and Save. Their prefix
        /// Redline_WordTrackChanges_ differs from the label key Redline_TrackedChangesAuthor.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: tracked changes author")]
        public const string Redline_WordTrackChanges_Open = "Settings.Redline_WordTrackChanges_Open";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: tracked changes author")]
        public const string Redline_WordTrackChanges_Save = "Settings.Redline_WordTrackChanges_Save";

        // Dropdown for Redline Word: Default Author
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: default author")]
        public const string Redline_DefaultAuthor_LastModified = "Settings.Redline_DefaultAuthor_LastModified";

        /// <summary>
        /// Second of six Redline_DefaultAuthor_ choices: LastModified, DocumentAuthor,
        /// OfficeUserName, OfficeUserInitials, Custom and Default. They are declared apart from
        /// Redline_DefaultAuthor_Tooltip, which shares the prefix.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: default author")]
        public const string Redline_DefaultAuthor_DocumentAuthor = "Settings.Redline_DefaultAuthor_DocumentAuthor";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: default author")]
        public const string Redline_DefaultAuthor_OfficeUserName = "Settings.Redline_DefaultAuthor_OfficeUserName";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: default author")]
        public const string Redline_DefaultAuthor_OfficeUserInitials = "Settings.Redline_DefaultAuthor_OfficeUserInitials";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: default author")]
        public const string Redline_DefaultAuthor_Custom = "Settings.Redline_DefaultAuthor_Custom";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Word: default author")]
        public const string Redline_DefaultAuthor_Default = "Settings.Redline_DefaultAuthor_Default";

        // Dropdown for Redline Excel: Compare Type
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Excel: compare type")]
        public const string Redline_Validation_ValueCannotBeEmpty = "Settings.Redline_Validation_ValueCannotBeEmpty";
        /// <summary>
        /// Three Excel compare type choices: ValuesAndFormulas, ValuesOnly and FormulasOnly, each
        /// prefixed Redline_ExcelCompare_.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Excel: compare type dropdown options")]
        public const string Redline_ExcelCompare_ValuesAndFormulas = "Settings.Redline_ExcelCompare_ValuesAndFormulas";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Excel: compare type dropdown options")]
        public const string Redline_ExcelCompare_ValuesOnly = "Settings.Redline_ExcelCompare_ValuesOnly";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Redline Excel: compare type dropdown options")]
        public const string Redline_ExcelCompare_FormulasOnly = "Settings.Redline_ExcelCompare_FormulasOnly";
        #endregion Drop down options

        #endregion General Settings

        #region View: Redline
        #region Caption
        // Caption
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- General, Viewer Language")]
        public const string General_Title = "Settings.General_Title";
        /// <summary>
        /// General_Title and General_Description form the caption of the general page. The View:
        /// Redline region that starts here runs through the viewer settings.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General")]
        public const string General_Description = "Settings.General_Description";
        #endregion Caption
        #region General
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General, scanned documents")]
        public const string General_ScannedDocuments = "Settings.General_ScannedDocuments";

        /// <summary>
        /// Always, Never and Auto share the General_Ocr_ prefix with this label, with the disabled
        /// tooltip and with CustomizePerComparison. The prefix alone therefore does not tell which
        /// keys are the mode choices.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "OCR - enabled")]
        public const string General_Ocr_Label = "Settings.General_Ocr_Label";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General, scanned documents OCR documents always")]
        public const string General_Ocr_Always = "Settings.General_Ocr_Always";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General, scanned documents OCR documents never")]
        public const string General_Ocr_Never = "Settings.General_Ocr_Never";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General, scanned documents OCR documents auto")]
        public const string General_Ocr_Auto = "Settings.General_Ocr_Auto";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General, scanned documents OCR documents disabled tooltip")]
        public const string General_Ocr_Disabled_Tooltip = "Settings.General_Ocr_Disabled_Tooltip";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General, scanned documents OCR documents customize per comparison")]
        public const string General_Ocr_CustomizePerComparison = "Settings.General_Ocr_CustomizePerComparison";

        /// <summary>
        /// General_ConversionEngine_ keys run alongside the General_PdfToDocxEngine_ keys declared
        /// earlier. The two sets have different values, so a key from one set never matches a key
        /// from the other.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General, PDF to Word Conversion Engine")]
        public const string General_ConversionEngine = "Settings.General_ConversionEngine";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General, PDF to Word Conversion Engine description")]
        public const string General_ConversionEngine_Description = "Settings.General_ConversionEngine_Description";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General, PDF to Word Conversion Engine dropdown options")]
        public const string General_ConversionEngine_Default = "Settings.General_ConversionEngine_Default";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General, PDF to Word Conversion Engine dropdown options")]
        public const string General_ConversionEngine_Lornetec = "Settings.General_ConversionEngine_Lornetec";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General, PDF to Word Conversion Engine tooltip text")]
        public const string General_ConversionEngine_Tooltip_Enabled = "Settings.General_ConversionEngine_Tooltip_Enabled";

        /// <summary>
        /// Label and tooltip pair for the single-instance option, joined only by the shared
        /// General_Word_SingleInstance_ stem.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General, Word Single Instance option")]
        public const string General_Word_SingleInstance_Label = "Settings.General_Word_SingleInstance_Label";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General, Word Single Instance option tooltip text")]
        public const string General_Word_SingleInstance_Tooltip = "Settings.General_Word_SingleInstance_Tooltip";
        #endregion General
        #region Startup
        /// <summary>
        /// Startup keys: a header, three startup options, an enabled tooltip, and a
        /// disable-welcome-notification _Label-style key with its own _Tooltip.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General, startup settings")]
        public const string General_Startup = "Settings.General_Startup";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General, start silently")]
        public const string General_Startup_SilentStart = "Settings.General_Startup_SilentStart";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General, start automatically")]
        public const string General_Startup_StartAutomatically = "Settings.General_Startup_StartAutomatically";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General, do not start with windows")]
        public const string General_Startup_NotStartWithWindows = "Settings.General_Startup_NotStartWithWindows";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General, startup settings tooltip text")]
        public const string General_Startup_Tooltip_Enabled = "Settings.General_Startup_Tooltip_Enabled";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General, disable welcome notification")]
        public const string General_Startup_DisableWelcomeNotification = "Settings.General_Startup_DisableWelcomeNotification";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General, disable welcome notification tooltip text")]
        public const string General_Startup_DisableWelcomeNotification_Tooltip = "Settings.General_Startup_DisableWelcomeNotification_Tooltip";
        #endregion Startup
        #region Global settings band
        /// <summary>
        /// The global shortcut label and its accelerator display text share the
        /// General_GlobalShortcut prefix. The second extends the first with a suffix.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General, global shortcut")]
        public const string General_GlobalShortcut = "Settings.General_GlobalShortcut";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General, global shortcut  accelerator button Clear")]
        public const string General_GlobalShortcut_AcceleratorDisplay = "Settings.General_GlobalShortcut_AcceleratorDisplay";
        #endregion Global settings band

        #region Comparison Settings
        /// <summary>
        /// Comparison settings: a header, a cleanup option with its tooltip, the save-dialog
        /// location label, and the summary initial-state label.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General, Comparison Settings")]
        public const string General_Comparison = "Settings.General_Comparison";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General, Comparison Settings, Cleanup Option")]
        public const string General_Comparison_CleanupInputFiles = "Settings.General_Comparison_CleanupInputFiles";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General, Comparison Settings, Cleanup Option Tooltip Text")]
        public const string General_Comparison_CleanupInputFiles_Tooltip = "Settings.General_Comparison_CleanupInputFiles_Tooltip";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General, Comparison Settings, Save Dialog Initial Location")]
        public const string General_Comparison_SaveDialogInitialLocation_Label = "Settings.General_Comparison_SaveDialogInitialLocation_Label";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General, Comparison Settings, Open summary on compare complete")]
        public const string General_Comparison_SummaryInitialState_Label = "Settings.General_Comparison_SummaryInitialState_Label";

        /// <summary>
        /// Four summary choices, ShowExpanded, ShowCollapsed, Hidden and RememberBetweenSessions.
        /// They use the General_SummaryOptions_ prefix rather than the label key
        /// General_Comparison_SummaryInitialState_Label.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General, Comparison Settings, Open summary on compare complete, Expanded")]
        public const string General_SummaryOptions_ShowExpanded = "Settings.General_SummaryOptions_ShowExpanded";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General, Comparison Settings, Open summary on compare complete, Collapsed")]
        public const string General_SummaryOptions_ShowCollapsed = "Settings.General_SummaryOptions_ShowCollapsed";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General, Comparison Settings, Open summary on compare complete, Hidden")]
        public const string General_SummaryOptions_Hidden = "Settings.General_SummaryOptions_Hidden";
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General, Comparison Settings, Open summary on compare complete, Remember my choice between comparisons")]
        public const string General_SummaryOptions_RememberBetweenSessions = "Settings.General_SummaryOptions_RememberBetweenSessions";
        #endregion Comparison Settings

        #region Viewer Settings
        /// <summary>
        /// Navigation shortcut label and tooltip. The three shortcut choices are declared further
        /// down with the same General_Viewer_NavigationShortcuts_ prefix.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General, Hot Key&")]
        public const string General_Viewer_NavigationShortcuts_Label = "Settings.General_Viewer_NavigationShortcuts_Label";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General, Hot Key Tooltip Text")]
        public const string General_Viewer_NavigationShortcuts_Tooltip = "Settings.General_Viewer_NavigationShortcuts_Tooltip";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General, Deduplicate header/footer")]
        public const string General_Viewer_DeduplicateHeaderFooter = "Settings.General_Viewer_DeduplicateHeaderFooter";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General, Deduplicate header/footer tooltip text")]
        public const string General_Viewer_DeduplicateHeaderFooter_Tooltip = "Settings.General_Viewer_DeduplicateHeaderFooter_Tooltip";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General, Language")]
        public const string General_Language = "Settings.General_Language";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General, Office buttons, Ctrl alt + F1 F2 F3. Native in Office settings")]
        public const string General_ShowNativeInOffice = "Settings.General_ShowNativeInOffice";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General, free text annnotation font label; i.e. element Label")]
        public const string General_FreeTextFont_Label = "Settings.General_FreeTextFont_Label";

        /// <summary>
        /// Distinct from General_HelpImproveLornetec near the end of the class. The two have
        /// different values, so text stored under one key is not found through the other.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Improve Lornetec - consent option")]
        public const string General_ImproveLornetec = "Settings.General_ImproveLornetec"; 

        /// <summary>
        /// Its tooltip key, General_Experimental_Tooltip, is declared further down at the end of
        /// this region, not next to it.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General, Experimental options for STD-703: Count result, opening of documents.")]
        public const string General_Experimental = "Settings.General_Experimental";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General, Show internal settings")]
        public const string General_Internal_ShowInternalSettings = "Settings.General_Internal_ShowInternalSettings";

        /// <summary>
        /// Three change list choices: Shown, Hidden and RememberBetweenComparisons.
        /// General_ChangeListToggleContent and General_ChangeListToggleTooltip, declared much
        /// later, are separate keys.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General, change list toggle visibility option: Shown")]
        public const string General_ChangeListVisibility_Shown = "Settings.General_ChangeListVisibility_Shown";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General, change list toggle visibility option: Hidden")]
        public const string General_ChangeListVisibility_Hidden = "Settings.General_ChangeListVisibility_Hidden";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General, change list toggle visibility option: Remember my choice")]
        public const string General_ChangeListVisibility_RememberBetweenComparisons = "Settings.General_ChangeListVisibility_RememberBetweenComparisons";

        /// <summary>
        /// Four General_ExportPolicy_ choices: OlderFilePath, NewerFilePath, DefaultMyDocuments and
        /// PreviousLocation. Only the field name decides the value; the description strings are not
        /// checked.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Export location. Default is older file's folder.")]
        public const string General_ExportPolicy_OlderFilePath = "Settings.General_ExportPolicy_OlderFilePath";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Export location. Default is newer file's folder.")]
        public const string General_ExportPolicy_NewerFilePath = "Settings.General_ExportPolicy_NewerFilePath";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Export location. Default is current user's 'My Documents' folder.")]
        public const string General_ExportPolicy_DefaultMyDocuments = "Settings.General_ExportPolicy_DefaultMyDocuments";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Export location. Default is older file's folder.")]
        public const string General_ExportPolicy_PreviousLocation = "Settings.General_ExportPolicy_PreviousLocation";

        /// <summary>
        /// Three navigation shortcut choices: CtrlArrows, F7F8 and CtrlPN. All three pass the same
        /// description string, so only the field name tells them apart.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Navigation shortcut label: ctrl + ->")]
        public const string General_Viewer_NavigationShortcuts_CtrlArrows = "Settings.General_Viewer_NavigationShortcuts_CtrlArrows";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Navigation shortcut label: ctrl + ->")]
        public const string General_Viewer_NavigationShortcuts_F7F8 = "Settings.General_Viewer_NavigationShortcuts_F7F8";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Navigation shortcut label: ctrl + ->")]
        public const string General_Viewer_NavigationShortcuts_CtrlPN = "Settings.General_Viewer_NavigationShortcuts_CtrlPN";

        /// <summary>
        /// Tooltip for General_Experimental, declared well after it. The pairing rests only on the
        /// shared stem and the _Tooltip suffix.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, General, Experimental option toottip message")]
        public const string General_Experimental_Tooltip = "Settings.General_Experimental_Tooltip";

        #endregion Viewer settings
        #endregion View: Redline

        #region View: One Click
        /// <summary>
        /// Four OneClick_ steps, ComparisonType, NextAction, SelectFiles and
        /// SelectLocalSaveLocation, each a _Title/_Description pair. The descriptions number the
        /// steps one to four.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, OneClick, Comparison Type")]
        public const string OneClick_ComparisonType_Title = "Settings.OneClick_ComparisonType_Title";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, OneClick, 1 Description; 'Choose your preferred output files from the comparison.'")]
        public const string OneClick_ComparisonType_Description = "Settings.OneClick_ComparisonType_Description";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, OneClick, Next Action")]
        public const string OneClick_NextAction_Title = "Settings.OneClick_NextAction_Title";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, OneClick, 2 Choose what to do with the generated output files.")]
        public const string OneClick_NextAction_Description = "Settings.OneClick_NextAction_Description";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, OneClick, Select files")]
        public const string OneClick_SelectFiles_Title = "Settings.OneClick_SelectFiles_Title";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, OneClick, 3 Choose the files you would like to compare in the file chooser to compare.")]
        public const string OneClick_SelectFiles_Description = "Settings.OneClick_SelectFiles_Description";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, OneClick, Select Local Save Location")]
        public const string OneClick_SelectLocalSaveLocation_Title = "Settings.OneClick_SelectLocalSaveLocation_Title";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, OneClick, 4 Choose your default local save location for the generated outputs when generating locally.")]
        public const string OneClick_SelectLocalSaveLocation_Description = "Settings.OneClick_SelectLocalSaveLocation_Description";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, OneClick, Open generated output files in their default app")]
        public const string OneClick_OpenSavedLocation_Label = "Settings.OneClick_OpenSavedLocation_Label";

        /// <summary>
        /// A failure message key under the same OneClick_ prefix as the step captions. It is not
        /// part of any _Title/_Description pair.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, OneClick, Cannot save settings.")]
        public const string OneClick_CantSaveSettings = "Settings.OneClick_CantSaveSettings";
        #endregion View: OneClick

        #region Viewer+Redline Settings
        #region Dropdown common options
        /// <summary>
        /// These keys are named QuickCompare_ but, like every key here, take the "Settings." prefix
        /// in their value.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Sections: Browse: Document upload rectangle: Older label")]
        public const string QuickCompare_Older = "Settings.QuickCompare_Older";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Sections: Browse: Document upload rectangle: Newer label")]
        public const string QuickCompare_Newer = "Settings.QuickCompare_Newer";

        /// <summary>
        /// Output choices for document compare, each a QuickCompare_..._Label key: tracked-changes
        /// docx, changed-pages-only PDF, redline PDF, redline docx, departures table docx and
        /// side-by-side PDF. The xlsx and pptx labels are declared near the end of the class.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, OneClick, Next Action, Dropdown options for Document compare: .docx tracked changes output with changed pages only")]
        public const string QuickCompare_TrackedChangesDocx_Label = "Settings.QuickCompare_TrackedChangesDocx_Label";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, OneClick, Next Action, Dropdown options for Document compare: .pdf tracked changes output changed pages only")]
        public const string QuickCompare_RedlineChangedPagesOnlyPdf_Label = "Settings.QuickCompare_RedlineChangedPagesOnlyPdf_Label";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, OneClick, Next Action, Dropdown options for Document compare: .pdf tracked changes output")]
        public const string QuickCompare_RedlinePdf_Label = "Settings.QuickCompare_RedlinePdf_Label";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, OneClick, Next Action, Dropdown options for Document compare: .docx tracked changes output")]
        public const string QuickCompare_RedlineDocx_Label = "Settings.QuickCompare_RedlineDocx_Label";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, OneClick, Next Action, Dropdown options for Document compare: .docx table of changes output; i.e. departures table")]
        public const string QuickCompare_DeparturesTableDocx_Label = "Settings.QuickCompare_DeparturesTableDocx_Label";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, OneClick, Next Action, Dropdown options for Document compare: side by side pdf")]
        public const string QuickCompare_SideBySidePdf_Label = "Settings.QuickCompare_SideBySidePdf_Label";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, OneClick, Next Action, Dropdown options for Document compare: side by side view without Word engine")]
        public const string QuickCompare_SideBySide_Label = "Settings.QuickCompare_SideBySide_Label";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, OneClick, Next Action, Dropdown options for Document compare: 'Open in viewer' option")]
        public const string QuickCompare_ViewWithLornetec = "Settings.QuickCompare_ViewWithLornetec";

        /// <summary>
        /// Clipboard option with its toast text QuickCompare_Copied just below. The two share a
        /// stem but not a suffix pattern.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, OneClick, Next Action, Dropdown options for Document compare: 'Copy to clipboard' option to put all output documents in clipboard.")]
        public const string QuickCompare_CopyToClipboard = "Settings.QuickCompare_CopyToClipboard";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Copy to clipboard toast notification")]
        public const string QuickCompare_Copied = "Settings.QuickCompare_Copied";
        #endregion Dropdown common options

        #region Validation
        /// <summary>
        /// Three QuickCompare_Validation_ messages, one per missing selection: comparison output,
        /// next action, and at least one output file.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Sections validation")]
        public const string QuickCompare_Validation_SelectComparisonOutput = "Settings.QuickCompare_Validation_SelectComparisonOutput";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Sections validation")]
        public const string QuickCompare_Validation_SelectNextAction = "Settings.QuickCompare_Validation_SelectNextAction";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Sections validation")]
        public const string QuickCompare_Validation_SelectAtLeastOneOutputFile = "Settings.QuickCompare_Validation_SelectAtLeastOneOutputFile";
        #endregion Validation
        #endregion Viewer+Redline Settings

        #region DMS Settings
        // Tab Label - Integrations
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Dms_Integrations_Title = "Settings.Dms_Integrations_Title";

        /// <summary>
        /// Caption of the integrations tab, paired with Dms_Integrations_Title above by the
        /// _Description suffix.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Dms_Integrations_Description = "Settings.Dms_Integrations_Description";

        /// <summary>
        /// Dms_General_ keys hold settings that cover every integration. The previous-version
        /// strategy choices for the label below sit near the end of the class, without attributes.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Integrations: General: Header")]
        public const string Dms_General_Header = "Settings.Dms_General_Header";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Integrations: General: Universal Config: Label")]
        public const string Dms_General_UniversalConfig = "Settings.Dms_General_UniversalConfig";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Integrations: General: Enable Auto Latest Versions: Value")]
        public const string Dms_General_EnableAutoLatestVersions = "Settings.Dms_General_EnableAutoLatestVersions";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Integrations: General: Previous Version Strategy: Label")]
        public const string Dms_General_PreviousVersionStrategy_Label = "Settings.Dms_General_PreviousVersionStrategy_Label";

        #region iManage
        /// <summary>
        /// Dms_Imanage_ keys for the integration's page: a description, enable, auto login, system
        /// browser, extra logging and open-uploaded options.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Dms_Imanage_Description = "Settings.Dms_Imanage_Description";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Integrations, iManage: Checkbox Label: Enable iManage integration")]
        public const string Dms_Imanage_Enable = "Settings.Dms_Imanage_Enable";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Integrations, iManage: Checkbox Label: Auto login")]
        public const string Dms_Imanage_AutoLogin = "Settings.Dms_Imanage_AutoLogin";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Integrations, iManage: Checkbox Label: Use system browser for authentication")]
        public const string Dms_Imanage_UseSystemBrowser = "Settings.Dms_Imanage_UseSystemBrowser";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Integrations, iManage: Checkbox Label: Enable debug logging for iManage")]
        public const string Dms_Imanage_EnableExtraLogging = "Settings.Dms_Imanage_EnableExtraLogging";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Integrations, iManage: Checkbox Label: Open uploaded documents in browser")]
        public const string Dms_Imanage_OpenUploadedInBrowser = "Settings.Dms_Imanage_OpenUploadedInBrowser";

        /// <summary>
        /// Dms_Status_Label has no integration segment, unlike its neighbours, even though it is
        /// declared in the iManage region.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Integrations, iManage: Label: Status")]
        public const string Dms_Status_Label = "Settings.Dms_Status_Label";

        /// <summary>
        /// Cloud and OnPremises service choices, followed by the on-premises config header and its
        /// three field labels.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Integrations, iManage: Switch Cloud: Header")]
        public const string Dms_Imanage_Service_Cloud = "Settings.Dms_Imanage_Service_Cloud";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Integrations, iManage: Switch OnPremises: Header")]
        public const string Dms_Imanage_Service_OnPremises = "Settings.Dms_Imanage_Service_OnPremises";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Integrations, iManage: OnPremises Config: Header")]
        public const string Dms_Imanage_ConfigOnPrem_Header = "Settings.Dms_Imanage_ConfigOnPrem_Header";

        /// <summary>
        /// Three field labels for the on-premises config: service URL, app ID and comm port.
        /// Dms_Validation_InvalidUrl, declared much later, is a separate key.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Integrations, iManage: Service URL: Label")]
        public const string Dms_Imanage_ServiceUrl_Label = "Settings.Dms_Imanage_ServiceUrl_Label";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Integrations, iManage: App ID: Label")]
        public const string Dms_Imanage_AppId_Label = "Settings.Dms_Imanage_AppId_Label";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Integrations, iManage: Comm Port: Label")]
        public const string Dms_Imanage_CommPort_Label = "Settings.Dms_Imanage_CommPort_Label";

        /// <summary>
        /// Dms_Reset has no integration segment. Dms_Authorize, Dms_Connect, Dms_Logout and
        /// Dms_Login follow the same pattern.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Integrations, iManage: Button: Reset")]
        public const string Dms_Reset = "Settings.Dms_Reset";
        #endregion iManage

        #region SharePoint
        /// <summary>
        /// Dms_SharePoint_ description and enable keys. More Dms_SharePoint_ keys sit in the
        /// License Tab region and near the end of the class.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Dms_SharePoint_Description = "Settings.Dms_SharePoint_Description";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Integrations, SharePoint: Checkbox Label: Enable SharePoint integration")]
        public const string Dms_SharePoint_Enable = "Settings.Dms_SharePoint_Enable";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Dms_Authorize = "Settings.Dms_Authorize";
        #endregion SharePoint

        #region NetDocs
        /// <summary>
        /// Dms_NetDocs_ description, enable, and auto check-in label with its tooltip. The tooltip
        /// is declared before the label here.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Dms_NetDocs_Description = "Settings.Dms_NetDocs_Description";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Integrations, NetDocs: Checkbox Label: Enable NetDocs integration")]
        public const string Dms_NetDocs_Enable = "Settings.Dms_NetDocs_Enable";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Integrations, NetDocs: Auto Check-in tooltip")]
        public const string Dms_NetDocs_AutoCheckIn_Tooltip = "Settings.Dms_NetDocs_AutoCheckIn_Tooltip";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Integrations, NetDocs: Auto Check-in: Label")]
        public const string Dms_NetDocs_EnableAutoCheckIn = "Settings.Dms_NetDocs_EnableAutoCheckIn";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Dms_Connect = "Settings.Dms_Connect";
        #endregion NetDocs

        #region Worldox
        /// <summary>
        /// Dms_Worldox_ description and enable keys. The matching tooltip key is declared later,
        /// without an attribute.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Dms_Worldox_Description = "Settings.Dms_Worldox_Description";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Integrations, Worldox: Checkbox Label: Enable Worldox integration")]
        public const string Dms_Worldox_Enable = "Settings.Dms_Worldox_Enable";
        #endregion Worldox

        #region Renvobex DMS
        /// <summary>
        /// Dms_Renvobex_ description and enable keys. Both carry a description argument, unlike the
        /// Worldox pair above.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Integrations, Renvobex DMS: Description")]
        public const string Dms_Renvobex_Description = "Settings.Dms_Renvobex_Description";

        [CultureKey(UsedIn.Settings, Screen.Settings, "Cog:- Settings, Integrations, Renvobex DMS: Checkbox Label: Enable Renvobex DMS integration")]
        public const string Dms_Renvobex_Enable = "Settings.Dms_Renvobex_Enable";
        #endregion Renvobex DMS
        #endregion DMS Settings

        #region License Tab
        /// <summary>
        /// The License Tab region holds Dms_ account and SharePoint keys. Region names change
        /// nothing, so these keys behave the same as those in the DMS Settings region.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Dms_Logout = "Settings.Dms_Logout";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Dms_ClearAuthorization = "Settings.Dms_ClearAuthorization";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Dms_ClearAuthorization_Done = "Settings.Dms_ClearAuthorization_Done";

        /// <summary>
        /// SharePoint keys from here to Dms_SharePoint_AvailableOffline cover a tooltip, refresh
        /// and sign-out actions, status texts, section names and a root name.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Dms_SharePoint_Tooltip_EnableIntegration = "Settings.Dms_SharePoint_Tooltip_EnableIntegration";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Dms_SharePoint_Refresh = "Settings.Dms_SharePoint_Refresh";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Dms_SharePoint_SignOut = "Settings.Dms_SharePoint_SignOut";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Dms_SharePoint_SignOutAll = "Settings.Dms_SharePoint_SignOutAll";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Dms_SharePoint_UnknownTenant = "Settings.Dms_SharePoint_UnknownTenant";

        /// <summary>
        /// The two status keys ending in _Format are named apart from the plain
        /// Dms_SharePoint_Status_Checking. The suffix is only part of the name and value.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Dms_SharePoint_Status_SignedIn_Format = "Settings.Dms_SharePoint_Status_SignedIn_Format";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Dms_SharePoint_Status_NeedsReauth_Format = "Settings.Dms_SharePoint_Status_NeedsReauth_Format";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Dms_SharePoint_Status_Checking = "Settings.Dms_SharePoint_Status_Checking";

        /// <summary>
        /// Five Dms_SharePoint_Section_ names: Recent, Followed, LocallySynced, Embedded and
        /// EmbeddedContainer.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Dms_SharePoint_Section_Recent = "Settings.Dms_SharePoint_Section_Recent";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Dms_SharePoint_Section_Followed = "Settings.Dms_SharePoint_Section_Followed";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Dms_SharePoint_Section_LocallySynced = "Settings.Dms_SharePoint_Section_LocallySynced";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Dms_SharePoint_Section_Embedded = "Settings.Dms_SharePoint_Section_Embedded";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Dms_SharePoint_Section_EmbeddedContainer = "Settings.Dms_SharePoint_Section_EmbeddedContainer";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Dms_SharePoint_RootName = "Settings.Dms_SharePoint_RootName";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Dms_SharePoint_AvailableOffline = "Settings.Dms_SharePoint_AvailableOffline";

        /// <summary>
        /// From here to the end of the region, five fields carry no CultureKey attribute. They lack
        /// the UsedIn and Screen tags that their neighbours carry, though their values follow the
        /// same "Settings." plus name rule.
        /// </summary>
        public const string Dms_Worldox_Tooltip_EnableIntegration = "Settings.Dms_Worldox_Tooltip_EnableIntegration";

        public const string Dms_Renvobex_Tooltip_EnableIntegration = "Settings.Dms_Renvobex_Tooltip_EnableIntegration";

        /// <summary>
        /// NetDocs connect error and status keys: a connected _Format key and a disconnected key,
        /// both without attributes.
        /// </summary>
        public const string Dms_NetDocs_ConnectError = "Settings.Dms_NetDocs_ConnectError";

        public const string Dms_NetDocs_Status_Connected_Format = "Settings.Dms_NetDocs_Status_Connected_Format";

        public const string Dms_NetDocs_Status_Disconnected = "Settings.Dms_NetDocs_Status_Disconnected";
        #endregion License Tab

        #region Imanage
        
          /// <summary>
          /// Starts a region of six Dms_ keys, all without a CultureKey attribute. The extra
          /// indentation here has no effect on the code.
          /// </summary>
          public const string Dms_Imanage_ConfigTooltip_Connected = "Settings.Dms_Imanage_ConfigTooltip_Connected";

        public const string Dms_Imanage_ConfigTooltip_Disconnected = "Settings.Dms_Imanage_ConfigTooltip_Disconnected";

        public const string Dms_Login = "Settings.Dms_Login";

        public const string Dms_Connecting = "Settings.Dms_Connecting";

        /// <summary>
        /// The connected status key ends in _Format, like the SharePoint and NetDocs connected
        /// keys. The disconnected one does not.
        /// </summary>
        public const string Dms_Imanage_Status_Connected_Format = "Settings.Dms_Imanage_Status_Connected_Format";

        public const string Dms_Imanage_Status_Disconnected = "Settings.Dms_Imanage_Status_Disconnected";

        #endregion


        /// <summary>
        /// Done has no section prefix, so its value is just "Settings.Done".
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Done = "Settings.Done";

        /// <summary>
        /// Carries the CultureKey attribute, unlike the attribute-less Dms_ fields around it.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Dms_Imanage_Tooltip_EnableIntegration = "Settings.Dms_Imanage_Tooltip_EnableIntegration";

        /// <summary>
        /// Declared without a CultureKey attribute, like the five fields that follow.
        /// </summary>
        public const string Dms_LoadLatestPairTooltip = "Settings.Dms_LoadLatestPairTooltip";

        /// <summary>
        /// Validation message for URL input. It has no attribute and no blank-line separation from
        /// the strategy keys below.
        /// </summary>
        public const string Dms_Validation_InvalidUrl = "Settings.Dms_Validation_InvalidUrl";
        /// <summary>
        /// Two previous-version strategy choices, ImmediatePrevious and PreviousMajor, each with a
        /// _Name and a _Tooltip key. All four have no attribute.
        /// </summary>
        public const string Dms_PreviousVersionStrategy_ImmediatePrevious_Name = "Settings.Dms_PreviousVersionStrategy_ImmediatePrevious_Name";
        public const string Dms_PreviousVersionStrategy_ImmediatePrevious_Tooltip = "Settings.Dms_PreviousVersionStrategy_ImmediatePrevious_Tooltip";
        public const string Dms_PreviousVersionStrategy_PreviousMajor_Name = "Settings.Dms_PreviousVersionStrategy_PreviousMajor_Name";
        public const string Dms_PreviousVersionStrategy_PreviousMajor_Tooltip = "Settings.Dms_PreviousVersionStrategy_PreviousMajor_Tooltip";
        
        #region Add-In View

        /// <summary>
        /// Add-ins page keys: caption, an extensions group header, a file explorer extension label,
        /// a group header, per-application labels, and a learn-more link text.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string AddIns_Title = "Settings.AddIns_Title";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string AddIns_Description = "Settings.AddIns_Description";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string AddIns_ExtensionsGroup_Header = "Settings.AddIns_ExtensionsGroup_Header";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string AddIns_FileExplorerExtension_Label = "Settings.AddIns_FileExplorerExtension_Label";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string AddIns_Group_Header = "Settings.AddIns_Group_Header";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string AddIns_OutlookJs_Label = "Settings.AddIns_OutlookJs_Label";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string AddIns_LearnMore = "Settings.AddIns_LearnMore";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string AddIns_Word_Label = "Settings.AddIns_Word_Label";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string AddIns_Outlook_Label = "Settings.AddIns_Outlook_Label";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string AddIns_Excel_Label = "Settings.AddIns_Excel_Label";

        #endregion

        #region Licensing View

        /// <summary>
        /// Licensing page: caption, details header, field labels, two buttons, and the text shown
        /// for each licence state.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Licensing_Title = "Settings.Licensing_Title";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Licensing_Description = "Settings.Licensing_Description";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Licensing_Details_Header = "Settings.Licensing_Details_Header";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Licensing_LicensedTo_Label = "Settings.Licensing_LicensedTo_Label";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Licensing_Product_Label = "Settings.Licensing_Product_Label";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Licensing_ProductKey_Label = "Settings.Licensing_ProductKey_Label";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Licensing_Deactivate_Button = "Settings.Licensing_Deactivate_Button";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Licensing_BuyLicense_Button = "Settings.Licensing_BuyLicense_Button";

        /// <summary>
        /// Fallback texts for a missing product key and for the unlicensed state.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Licensing_ProductKey_Unknown = "Settings.Licensing_ProductKey_Unknown";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Licensing_LicensedTo_Unlicensed = "Settings.Licensing_LicensedTo_Unlicensed";

        /// <summary>
        /// Trial and full licence texts end in _Format, while the perpetual text does not.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Licensing_LicensedTo_Trial_Format = "Settings.Licensing_LicensedTo_Trial_Format";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Licensing_LicensedTo_Full_Format = "Settings.Licensing_LicensedTo_Full_Format";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Licensing_LicensedTo_Perpetual = "Settings.Licensing_LicensedTo_Perpetual";

        /// <summary>
        /// Singular and plural day texts are separate keys. Nothing in this class picks between
        /// them, so that choice is made where they are read.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Time_Day_Singular = "Settings.Time_Day_Singular";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Time_Day_Plural = "Settings.Time_Day_Plural";

        #endregion Licensing View

        #region System verification
        
        /// <summary>
        /// A restart message with two choices, RestartNow and RestartLater, all under the
        /// Troubleshooting_CefSharpRestart_ prefix.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Troubleshooting_CefSharpRestart_Message = "Settings.Troubleshooting_CefSharpRestart_Message";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Troubleshooting_CefSharpRestart_RestartNow = "Settings.Troubleshooting_CefSharpRestart_RestartNow";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Troubleshooting_CefSharpRestart_RestartLater = "Settings.Troubleshooting_CefSharpRestart_RestartLater";

        /// <summary>
        /// Certificate check results: found in the machine store, found in the user store, a
        /// not-found prompt, an added confirmation, and an error prompt.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Troubleshooting_VerifyCert_FoundInMachine_Format = "Settings.Troubleshooting_VerifyCert_FoundInMachine_Format";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Troubleshooting_VerifyCert_FoundInUser_Format = "Settings.Troubleshooting_VerifyCert_FoundInUser_Format";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Troubleshooting_VerifyCert_NotFound_Prompt_Format = "Settings.Troubleshooting_VerifyCert_NotFound_Prompt_Format";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Troubleshooting_VerifyCert_Added = "Settings.Troubleshooting_VerifyCert_Added";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Troubleshooting_VerifyCert_AddError_SendLogsPrompt = "Settings.Troubleshooting_VerifyCert_AddError_SendLogsPrompt";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Troubleshooting_SendLogs_IncludeObfuscated_Prompt = "Settings.Troubleshooting_SendLogs_IncludeObfuscated_Prompt";
        
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Troubleshooting_FileObfuscation_Prompt = "Settings.Troubleshooting_FileObfuscation_Prompt";

        /// <summary>
        /// A generic troubleshooting error text. The _Format suffix is part of its name and value.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Troubleshooting_Generic_SorrySomethingWrong_Format = "Settings.Troubleshooting_Generic_SorrySomethingWrong_Format";

        #endregion System verification
        /// <summary>
        /// These General_ keys sit after the last region has closed and are not inside any region,
        /// which changes nothing about how they behave.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string General_SelectLanguage = "Settings.General_SelectLanguage";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string General_ChangeListToggleContent = "Settings.General_ChangeListToggleContent";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string General_ChangeListToggleTooltip = "Settings.General_ChangeListToggleTooltip";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string General_HotKeyEnabledLabel = "Settings.General_HotKeyEnabledLabel";

        /// <summary>
        /// Error report and statistics labels, followed by two tooltip keys whose names do not end
        /// in _Tooltip.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string General_ErrorReportsDisabledLabel = "Settings.General_ErrorReportsDisabledLabel";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string General_StatisticsReportsLabel = "Settings.General_StatisticsReportsLabel";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string General_SettingsTelemetryTooltipMessage = "Settings.General_SettingsTelemetryTooltipMessage";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string General_ErrorReportingSymbolTooltip = "Settings.General_ErrorReportingSymbolTooltip";

        /// <summary>
        /// Create and rename dialog keys for profiles, each a _Title/_Heading pair, then shared
        /// name and based-on labels.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Profiles_CreateDialog_Title = "Settings.Profiles_CreateDialog_Title";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Profiles_CreateDialog_Heading = "Settings.Profiles_CreateDialog_Heading";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Profiles_RenameDialog_Title = "Settings.Profiles_RenameDialog_Title";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Profiles_RenameDialog_Heading = "Settings.Profiles_RenameDialog_Heading";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Profiles_Name_Label = "Settings.Profiles_Name_Label";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Profiles_BasedOn_Label = "Settings.Profiles_BasedOn_Label";

        /// <summary>
        /// Two profile name validation messages: a length message, and an exists message ending in
        /// _Format.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Profiles_Validation_NameLength = "Settings.Profiles_Validation_NameLength";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Profiles_Validation_NameExists_Format = "Settings.Profiles_Validation_NameExists_Format";

        #region System Verification Task Keys

        /// <summary>
        /// Fourteen SystemVerification_Steps_ keys, one per step name, from WindowsContextMenu
        /// through Ocr, followed by a section title key.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string SystemVerification_Steps_WindowsContextMenu = "Settings.SystemVerification_Steps_WindowsContextMenu";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string SystemVerification_Steps_WindowsCustomUrlScheme = "Settings.SystemVerification_Steps_WindowsCustomUrlScheme";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string SystemVerification_Steps_OfficeInstalled = "Settings.SystemVerification_Steps_OfficeInstalled";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string SystemVerification_Steps_OutlookInstalled = "Settings.SystemVerification_Steps_OutlookInstalled";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string SystemVerification_Steps_WordAddin = "Settings.SystemVerification_Steps_WordAddin";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string SystemVerification_Steps_WordSettings = "Settings.SystemVerification_Steps_WordSettings";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string SystemVerification_Steps_WordPdfToDocx = "Settings.SystemVerification_Steps_WordPdfToDocx";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string SystemVerification_Steps_CompareSideBySidePdf = "Settings.SystemVerification_Steps_CompareSideBySidePdf";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string SystemVerification_Steps_ConvertDocxToPdf = "Settings.SystemVerification_Steps_ConvertDocxToPdf";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string SystemVerification_Steps_ConvertPptToPdf = "Settings.SystemVerification_Steps_ConvertPptToPdf";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string SystemVerification_Steps_CompareRedline = "Settings.SystemVerification_Steps_CompareRedline";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string SystemVerification_Steps_CompareRedlinePpt = "Settings.SystemVerification_Steps_CompareRedlinePpt";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string SystemVerification_Steps_CompareRedlinePdf = "Settings.SystemVerification_Steps_CompareRedlinePdf";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string SystemVerification_Steps_Ocr = "Settings.SystemVerification_Steps_Ocr";

        /// <summary>
        /// The section title for the steps above. It uses the SystemVerification_ prefix without a
        /// Steps_ segment.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string SystemVerification_SectionTitle = "Settings.SystemVerification_SectionTitle";

        #endregion

        #region Colors

        /// <summary>
        /// Twenty-five Redline_Color_ names from Auto through VintageGreen. Six more with the same
        /// prefix are declared in the Ppt region below.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Redline_Color_Auto = "Settings.Redline_Color_Auto";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Redline_Color_Black = "Settings.Redline_Color_Black";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Redline_Color_Blue = "Settings.Redline_Color_Blue";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Redline_Color_Turquoise = "Settings.Redline_Color_Turquoise";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Redline_Color_BrightGreen = "Settings.Redline_Color_BrightGreen";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Redline_Color_BrightMint = "Settings.Redline_Color_BrightMint";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Redline_Color_Pink = "Settings.Redline_Color_Pink";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Redline_Color_PastelIndigo = "Settings.Redline_Color_PastelIndigo";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Redline_Color_Red = "Settings.Redline_Color_Red";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Redline_Color_Yellow = "Settings.Redline_Color_Yellow";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Redline_Color_BrightYellow = "Settings.Redline_Color_BrightYellow";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Redline_Color_White = "Settings.Redline_Color_White";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Redline_Color_DarkBlue = "Settings.Redline_Color_DarkBlue";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Redline_Color_Teal = "Settings.Redline_Color_Teal";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Redline_Color_Green = "Settings.Redline_Color_Green";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Redline_Color_Violet = "Settings.Redline_Color_Violet";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Redline_Color_DarkRed = "Settings.Redline_Color_DarkRed";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Redline_Color_DarkYellow = "Settings.Redline_Color_DarkYellow";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Redline_Color_Gray50 = "Settings.Redline_Color_Gray50";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Redline_Color_Gray25 = "Settings.Redline_Color_Gray25";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Redline_Color_ClassicBlue = "Settings.Redline_Color_ClassicBlue";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Redline_Color_ClassicRed = "Settings.Redline_Color_ClassicRed";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Redline_Color_ClassicGreen = "Settings.Redline_Color_ClassicGreen";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Redline_Color_LeafGreen = "Settings.Redline_Color_LeafGreen";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Redline_Color_VintageGreen = "Settings.Redline_Color_VintageGreen";
        #endregion Colors

        /// <summary>
        /// Four keys here end in _Settings, so their values end in "_Settings" too. That suffix is
        /// separate from the leading "Settings." prefix.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string HardwareGraphicsAccelerationLabel_Settings = "Settings.HardwareGraphicsAccelerationLabel_Settings";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string CefSharpLogging_Setting = "Settings.CefSharpLogging_Setting";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string DebugToolsEnabledLabel_Settings = "Settings.DebugToolsEnabledLabel_Settings";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string DebugToolsEnabledToolTip_Settings = "Settings.DebugToolsEnabledToolTip_Settings";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string SaveLogsTooltip_Settings = "Settings.SaveLogsTooltip_Settings";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string SaveLogsBtnContent_Settings = "Settings.SaveLogsBtnContent_Settings";

        #region Ppt
        /// <summary>
        /// Six more Redline_Color_ names: LightYellow, LightBlue, LightPurple, LightOrange,
        /// LightGreen and Grey. They share the prefix with the Colors region, so all colour keys
        /// must be found by prefix rather than by region.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Redline_Color_LightYellow = "Settings.Redline_Color_LightYellow";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Redline_Color_LightBlue = "Settings.Redline_Color_LightBlue";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Redline_Color_LightPurple = "Settings.Redline_Color_LightPurple";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Redline_Color_LightOrange = "Settings.Redline_Color_LightOrange";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Redline_Color_LightGreen = "Settings.Redline_Color_LightGreen";

        /// <summary>
        /// Spelled Grey, while the Colors region uses Gray50 and Gray25. The spelling is part of
        /// the key value.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Redline_Color_Grey = "Settings.Redline_Color_Grey";
        #endregion Ppt

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string FileNameTemplate_Tooltip = "Settings.FileNameTemplate_Tooltip";

        /// <summary>
        /// TaskRunnerOption_ keys: a tooltip, three choices (Process, Thread and Default) and a
        /// description.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string TaskRunnerOption_ToolTip = "Settings.TaskRunnerOption_ToolTip";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string TaskRunnerOption_Process = "Settings.TaskRunnerOption_Process";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string TaskRunnerOption_Thread = "Settings.TaskRunnerOption_Thread";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string TaskRunnerOption_Default = "Settings.TaskRunnerOption_Default";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string TaskRunnerOption_Description = "Settings.TaskRunnerOption_Description";

        /// <summary>
        /// Preview_MultiLangSupport is declared outside both Preview Settings regions but uses the
        /// same Preview_ prefix.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Preview_MultiLangSupport = "Settings.Preview_MultiLangSupport";

        /// <summary>
        /// A SharePoint minor-versions option and its tooltip, declared apart from the other
        /// Dms_SharePoint_ keys.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Dms_SharePoint_HideMinorVersions = "Settings.Dms_SharePoint_HideMinorVersions";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Dms_SharePoint_HideMinorVersions_Tooltip = "Settings.Dms_SharePoint_HideMinorVersions_Tooltip";

        /// <summary>
        /// Third PdfToDocxEngine choice, declared far from the Default and Internal choices near
        /// the top of General Settings.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string General_PdfToDocxEngine_Apryse = "Settings.General_PdfToDocxEngine_Apryse";

        /// <summary>
        /// Endpoint management keys: an environment label, a header, default, test, save, help and
        /// logout texts, and endpoint name and URL labels.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Dms_Imanage_Environment_Label = "Settings.Dms_Imanage_Environment_Label";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Dms_Imanage_ManageEndpoints_Header = "Settings.Dms_Imanage_ManageEndpoints_Header";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Dms_Imanage_Default = "Settings.Dms_Imanage_Default";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Dms_Imanage_Test = "Settings.Dms_Imanage_Test";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Dms_Imanage_Save = "Settings.Dms_Imanage_Save";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Dms_Imanage_ManageEndpoints_Help = "Settings.Dms_Imanage_ManageEndpoints_Help";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Dms_Imanage_Logout = "Settings.Dms_Imanage_Logout";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Dms_Imanage_EndpointName = "Settings.Dms_Imanage_EndpointName";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Dms_Imanage_EndpointUrl = "Settings.Dms_Imanage_EndpointUrl";

        /// <summary>
        /// New-tab option for comparisons and its tooltip, joined by the _Tooltip suffix.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string General_Comparison_OpenComparisonInNewTab = "Settings.General_Comparison_OpenComparisonInNewTab";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string General_Comparison_OpenComparisonInNewTab_Tooltip = "Settings.General_Comparison_OpenComparisonInNewTab_Tooltip";

        /// <summary>
        /// The xlsx and pptx output labels, declared apart from the other QuickCompare_..._Label
        /// keys in the Viewer+Redline region.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string QuickCompare_RedlineXlsx_Label = "Settings.QuickCompare_RedlineXlsx_Label";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string QuickCompare_RedlinePptx_Label = "Settings.QuickCompare_RedlinePptx_Label";

        /// <summary>
        /// Compare-selector-in-window option and its tooltip.
        /// General_Comparison_ShowOpenCompareSelectorInWindow below is a separate key with a
        /// similar name.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string General_Comparison_CompareSelectorInWindow = "Settings.General_Comparison_CompareSelectorInWindow";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string General_Comparison_CompareSelectorInWindow_Tooltip = "Settings.General_Comparison_CompareSelectorInWindow_Tooltip";

        /// <summary>
        /// CompareMore choices: a label, plus Tab and Window.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string General_Comparison_CompareMore_Label = "Settings.General_Comparison_CompareMore_Label";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string General_Comparison_CompareMore_Tab = "Settings.General_Comparison_CompareMore_Tab";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string General_Comparison_CompareMore_Window = "Settings.General_Comparison_CompareMore_Window";

        /// <summary>
        /// CompareMode choices: a label, Tab and Window, and a tooltip. The set mirrors CompareMore
        /// above, but the values differ.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string General_Comparison_CompareMode_Label = "Settings.General_Comparison_CompareMode_Label";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string General_Comparison_CompareMode_Tab = "Settings.General_Comparison_CompareMode_Tab";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string General_Comparison_CompareMode_Window = "Settings.General_Comparison_CompareMode_Window";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string General_Comparison_CompareMode_Tooltip = "Settings.General_Comparison_CompareMode_Tooltip";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string General_Comparison_ShowOpenCompareSelectorInWindow = "Settings.General_Comparison_ShowOpenCompareSelectorInWindow";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string General_Comparison_ShowOpenCompareSelectorInWindow_Tooltip = "Settings.General_Comparison_ShowOpenCompareSelectorInWindow_Tooltip";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string General_NewComparison = "Settings.General_NewComparison";

        /// <summary>
        /// General_SmartFileOrdering and its tooltip are distinct from the
        /// Preview_SmartFileOrdering keys. Each set has its own values.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string General_SmartFileOrdering = "Settings.General_SmartFileOrdering";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string General_SmartFileOrdering_Tooltip = "Settings.General_SmartFileOrdering_Tooltip";

        /// <summary>
        /// A text-only compare toggle with a description key. Neither name has a section prefix.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Enable_TextOnlyCompare = "Settings.Enable_TextOnlyCompare";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string TextOnlyCompare_Description = "Settings.TextOnlyCompare_Description";

        /// <summary>
        /// A Dms_General_ option and its tooltip, declared apart from the other Dms_General_ keys
        /// in the DMS region.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Dms_General_IncludeLocalCopyFromWordWhenComparingVersions = "Settings.Dms_General_IncludeLocalCopyFromWordWhenComparingVersions";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string Dms_General_IncludeLocalCopyFromWordWhenComparingVersions_Tooltip = "Settings.Dms_General_IncludeLocalCopyFromWordWhenComparingVersions_Tooltip";

        /// <summary>
        /// Terms title, then the help-improve and about texts that close the class. Each value
        /// follows the "Settings." plus field name rule.
        /// </summary>
        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string TermsAndConditions_Title = "Settings.TermsAndConditions_Title";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string General_HelpImproveLornetec = "Settings.General_HelpImproveLornetec";

        [CultureKey(UsedIn.Settings, Screen.Settings)]
        public const string General_AboutLornetec = "Settings.General_AboutLornetec";

    }
}
