/*
 * Builds a redline comparison profile and Excel redline settings from separately stored settings
 * in the "Feature" namespace. Each static field binds one named setting to a default and a tier
 * scope, and most defaults come from RedlineProfileSettings.Default. The values are read through
 * Value inside GetProfiles and GetLegacyExcelRedlineSettings, not when the fields are created.
 * GetProfiles assembles one editable "Basic" profile, folding four styling booleans into a
 * StyleChangeConfig flag set and parsing the markup JSON. GetLegacyExcelRedlineSettings combines
 * the Excel settings with the markup scheme of a profile passed in, such as one returned by
 * GetProfiles.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Lornetec.CompareRunner;
using Lornetec.Docx.Common.Settings;
using Lornetec.Settings;
using Lornetec.Json;
using log4net;

namespace Lornetec.CompareTool.Profiles
{
    public class LegacyProfileProvider
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LegacyProfileProvider));

        /// <summary>
        /// Every setting below is created from this namespace, so the string passed to each factory
        /// call is a key within "Feature".
        /// </summary>
        private static readonly SettingsNamespace ProfileSettings = new SettingsNamespace("Feature");

        /// <summary>
        /// Supplies most defaults below, so a setting that has never been stored yields the same
        /// value as the default profile.
        /// </summary>
        private static readonly RedlineProfileSettings DefaultProfile = RedlineProfileSettings.Default;

        /// <summary>
        /// Holds MarkupScheme JSON text, which GetProfiles parses and merges over
        /// DefaultProfile.RedlineMarkupScheme.
        /// </summary>
        public static readonly StringSetting MarkupSettingsConfig = ProfileSettings
            .LoadString("MarkupSettingsConfiguration", "",
                TierScope.UserOnly);

        private static readonly BooleanSetting CompareFootnotesAndEndnotes =
            ProfileSettings.Bool(nameof(CompareFootnotesAndEndnotes), DefaultProfile.CompareFootnotesAndEndnotes,
                TierScope.Standard);

        /// <summary>
        /// One setting drives both CompareHeaders and CompareFooters in GetProfiles, so headers and
        /// footers can't be toggled separately here. Its default is a literal true, not taken from
        /// DefaultProfile.
        /// </summary>
        private static readonly BooleanSetting CompareHeadersFooters =
            ProfileSettings.Bool("CompareHeadersFooters", true,
                TierScope.Standard);

        private static readonly BooleanSetting CompareWatermarks = ProfileSettings
            .Bool(nameof(CompareWatermarks), DefaultProfile.CompareWatermarks,
                TierScope.Standard);

        private static readonly BooleanSetting CompareCoverPage = ProfileSettings
            .Bool(nameof(CompareCoverPage),DefaultProfile.CompareCoverPage,
                TierScope.Standard);

        /// <summary>
        /// The lookup key is "RedlineMovesEnabled", not the field name, so renaming the field keeps
        /// the key but editing the string changes which stored value is read.
        /// </summary>
        private static readonly BooleanSetting MovesEnabled =
            ProfileSettings.Bool( "RedlineMovesEnabled", DefaultProfile.MovesEnabled,
                TierScope.Standard);

        private static readonly BooleanSetting StyleChangesEnabled = ProfileSettings
            .Bool("StyleChangesEnabled", DefaultProfile.StyleChangesEnabled,
                TierScope.Standard);

        /// <summary>
        /// Each of the four styling booleans defaults to whether DefaultProfile.StyleChangeConfig
        /// contains its flag. When none is stored, GetStyleChangeConfig therefore rebuilds those
        /// four flags exactly as in the default profile.
        /// </summary>
        private static readonly BooleanSetting StylingShowTextStyling =
            ProfileSettings.Bool("StylingShowTextStyling",
                DefaultProfile.StyleChangeConfig.HasFlag(StyleChangeConfig.TextStyling),
                TierScope.Standard);

        private static readonly BooleanSetting StylingShowFontChanges =
            ProfileSettings.Bool("StylingShowFontChanges",
                DefaultProfile.StyleChangeConfig.HasFlag(StyleChangeConfig.FontChanges),
                TierScope.Standard);

        private static readonly BooleanSetting StylingShowLayoutChanges =
            ProfileSettings.Bool("StylingShowLayoutChanges",
                DefaultProfile.StyleChangeConfig.HasFlag(StyleChangeConfig.LayoutChanges),
                TierScope.Standard);

        private static readonly BooleanSetting StylingShowMiscellaneous =
            ProfileSettings.Bool("StylingShowMiscellaneous",
                DefaultProfile.StyleChangeConfig.HasFlag(StyleChangeConfig.Miscellaneous),
                TierScope.Standard);

        /// <summary>
        /// The key comes from nameof, so it is the field name "RedlineDefaultAuthorOptionSetting",
        /// and renaming the field changes the key that is read. The same holds for every
        /// nameof-based key below.
        /// </summary>
        private static readonly EnumSetting<RedlineDefaultAuthorOptions>
            RedlineDefaultAuthorOptionSetting = ProfileSettings.Enum<RedlineDefaultAuthorOptions>(
                $"{nameof(RedlineDefaultAuthorOptionSetting)}",
                DefaultProfile.DefaultAuthorOption,
                TierScope.Standard);

        /// <summary>
        /// The default is given directly as ValuesAndFormulas rather than from DefaultProfile,
        /// unlike the profile settings above.
        /// </summary>
        public static readonly EnumSetting<ExcelRedlineCompareType> ExcelRedlineCompareType = ProfileSettings.Enum<ExcelRedlineCompareType>(
            $"{nameof(ExcelRedlineCompareType)}",
            Docx.Common.Settings.ExcelRedlineCompareType.ValuesAndFormulas, 
            TierScope.UserOnly); 

        public static readonly BooleanSetting ExcelRedlineDetectRowEdits = ProfileSettings.Bool(
            $"{nameof(ExcelRedlineDetectRowEdits)}",
            true, 
            TierScope.UserOnly);
        
        public static readonly BooleanSetting ExcelRedlineDetectColumnEdits = ProfileSettings.Bool(
            $"{nameof(ExcelRedlineDetectColumnEdits)}",
            true, 
            TierScope.UserOnly); 
        
        public static readonly BooleanSetting IsExcelRedlineGreyscaleEnabled = ProfileSettings.Bool(
            $"{nameof(IsExcelRedlineGreyscaleEnabled)}",
            true, 
            TierScope.UserOnly);

        public static readonly BooleanSetting IsExcelShowFormulaNotesEnabled = ProfileSettings.Bool(
            $"{nameof(IsExcelShowFormulaNotesEnabled)}",
            true, 
            TierScope.UserOnly);

        public static readonly BooleanSetting IsExcelMaximumChangesPerSheetEnabled = ProfileSettings.Bool($"{nameof(IsExcelMaximumChangesPerSheetEnabled)}",
            true,
            TierScope.UserOnly);
        
        /// <summary>
        /// The default cap is 100000 cell edits per sheet. It is copied next to
        /// IsExcelMaximumChangesPerSheetEnabled, which carries the separate on/off switch.
        /// </summary>
        public static readonly IntegerSetting ExcelMaximumChangesPerSheet = ProfileSettings.LoadInt($"{nameof(ExcelMaximumChangesPerSheet)}",
            100000,
            TierScope.UserOnly);

        private static readonly StringSetting RedlineDefaultAuthorCustomOptionValueSetting =
            ProfileSettings.LoadString($"{nameof(RedlineDefaultAuthorCustomOptionValueSetting)}",
                DefaultProfile.DefaultAuthorCustomOptionValue, TierScope.Standard);

        private static readonly BooleanSetting RedlineDefaultAuthorLauncherDropdownVisibleSetting =
            ProfileSettings.Bool($"{nameof(RedlineDefaultAuthorLauncherDropdownVisibleSetting)}",
                DefaultProfile.DefaultAuthorLauncherDropdownVisible,
                TierScope.Standard);

        /// <summary>
        /// Feeds the profile's ComparisonResolution under the key
        /// "SelectedSmallChangesLevelSetting".
        /// </summary>
        private static readonly EnumSetting<ComparisonResolution> SelectedSmallChangesLevelSetting = ProfileSettings.Enum<ComparisonResolution>(
            nameof(SelectedSmallChangesLevelSetting),
            DefaultProfile.ComparisonResolution,
            TierScope.Standard);

        private static readonly EnumSetting<RedlineTrackChangesBehaviour> RedlineTrackChangesBehaviour =
            ProfileSettings.Enum<RedlineTrackChangesBehaviour>
            (nameof(RedlineTrackChangesBehaviour),
                DefaultProfile.DefaultTrackChangesBehaviour,
                TierScope.Standard);

        /// <summary>
        /// Starts from None and ORs in one flag per true setting. For example, text styling and
        /// layout changes on and the other two off gives TextStyling | LayoutChanges, and all four
        /// off gives None.
        /// </summary>
        private static StyleChangeConfig GetStyleChangeConfig()
        {
            var res = StyleChangeConfig.None;
            if (StylingShowTextStyling.Value)
            {
                res |= StyleChangeConfig.TextStyling;
            }

            if (StylingShowFontChanges.Value)
            {
                res |= StyleChangeConfig.FontChanges;
            }

            if (StylingShowLayoutChanges.Value)
            {
                res |= StyleChangeConfig.LayoutChanges;
            }

            if (StylingShowMiscellaneous.Value)
            {
                res |= StyleChangeConfig.Miscellaneous;
            }

            return res;
        }

        /// <summary>
        /// Reads every profile setting when called and returns a sequence holding exactly one
        /// profile, or an empty sequence if any read or the JSON parse throws.
        /// </summary>
        internal static IEnumerable<RedlineProfileSettings> GetProfiles(){
            try{
                // The list is built inside the try block, so a failure while reading any setting
                // value escapes the initializer and is caught below instead of producing a partial
                // profile.
                return new List<RedlineProfileSettings>
                {
                    new()
                    {
                        // The profile is editable and named "Basic". CommentOption is fixed to
                        // CompareComments rather than read from a setting. Fields not set here
                        // keep the RedlineProfileSettings defaults.
                        ReadOnly = false,
                        Name = "Basic",
                        CompareHeaders = CompareHeadersFooters.Value,
                        CompareFooters = CompareHeadersFooters.Value,
                        CompareCoverPage = CompareCoverPage.Value,
                        CompareWatermarks = CompareWatermarks.Value,
                        CompareFootnotesAndEndnotes = CompareFootnotesAndEndnotes.Value,
                        MovesEnabled = MovesEnabled.Value,
                        DefaultAuthorOption = RedlineDefaultAuthorOptionSetting.Value,
                        DefaultAuthorCustomOptionValue =
                            RedlineDefaultAuthorCustomOptionValueSetting.Value,
                        DefaultAuthorLauncherDropdownVisible =
                            RedlineDefaultAuthorLauncherDropdownVisibleSetting.Value,
                        CommentOption = RedlineCommentOption.CompareComments,
                        ComparisonResolution = SelectedSmallChangesLevelSetting.Value,
                        DefaultTrackChangesBehaviour = RedlineTrackChangesBehaviour.Value,
                        StyleChangesEnabled = StyleChangesEnabled.Value,
                        StyleChangeConfig = GetStyleChangeConfig(),
                        RedlineMarkupScheme =
                            MarkupSchemeExtension.ToRedlineSettings(
                                MarkupSettingsConfig.Value.FromJson<MarkupScheme>(),
                                DefaultProfile.RedlineMarkupScheme),
                    },
                };
            }
            catch (Exception e)
            {
                // Every exception type is caught, so callers get no profile at all rather than an
                // exception.
                Logger.Warn("Unable to read StylingFlags flags from registry.", e);
                return Enumerable.Empty<RedlineProfileSettings>();
            }
        }

        /// <summary>
        /// Reads the Excel settings from storage on each call. Only the text and cell markup comes
        /// from the profile passed in.
        /// </summary>
        public static ExcelRedlineSettings GetLegacyExcelRedlineSettings (RedlineProfileSettings redlineSettings)
        {
            // Four parts of the scheme are used. Text deletion and insertion give the text styles,
            // and the cell delete and insert highlight colours are reused for both rows and
            // columns.
            var markupSettings = redlineSettings.RedlineMarkupScheme;
            
            return new ExcelRedlineSettings()
            {
                RedlineCompareType = ExcelRedlineCompareType.Value, 
                FormulaChangeNotesVisible = IsExcelShowFormulaNotesEnabled.Value,
                DetectColumnEdits = ExcelRedlineDetectColumnEdits.Value,
                DetectRowEdits = ExcelRedlineDetectRowEdits.Value,
                MaximumCellEditsPerSheet = ExcelMaximumChangesPerSheet.Value,
                IsExcelMaximumChangesPerSheetEnabled = IsExcelMaximumChangesPerSheetEnabled.Value,
                ShowMatchesInGreyscale = IsExcelRedlineGreyscaleEnabled.Value,
                MarkupSettings = new ExcelRedlineMarkupSettings()
                {
                    DeletedTextStyle = FromRedlineTextStyle(markupSettings.TextDeletion),
                    InsertedTextStyle = FromRedlineTextStyle(markupSettings.TextInsertion),
                    
                    DeletedRowColour = markupSettings.CellDelete.HighlightColor,
                    InsertedRowColour = markupSettings.CellInsert.HighlightColor,
                    
                    DeletedColumnColour = markupSettings.CellDelete.HighlightColor,
                    InsertedColumnColour = markupSettings.CellInsert.HighlightColor
                }
            };
        }

        /// <summary>
        /// A null TextColor becomes black. For example, a style with an underline and no
        /// strikethrough maps to Underline, and one with both maps to Underline | StrikeThrough.
        /// Emphasis and highlight colour are not carried over.
        /// </summary>
        private static ExcelCellTextStyle FromRedlineTextStyle(RedlineTextStyle style)
        {
            return new ExcelCellTextStyle
            {
                TextColour = style.TextColor ?? Color.Black,
                TextDecoration = GetUnderlineDecoration(style) | GetRedlineTextDecoration(style),
            };
        }

        private static CellTextDecoration GetUnderlineDecoration(RedlineTextStyle style)
        {
            // Any non-zero underline value counts, so every underline variant collapses to the
            // single Underline decoration.
            return style.Underline != 0 ? CellTextDecoration.Underline : CellTextDecoration.None;
        }

        private static CellTextDecoration GetRedlineTextDecoration(RedlineTextStyle style)
        {
            // As with underline, any non-zero strikethrough value maps to StrikeThrough regardless
            // of its kind.
            return style.Strikethrough != 0 ? CellTextDecoration.StrikeThrough : CellTextDecoration.None;
        }
    }
}
