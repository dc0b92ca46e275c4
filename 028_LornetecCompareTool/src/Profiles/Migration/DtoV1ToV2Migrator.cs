/*
 * Converts a version 1 redline profile DTO into its version 2 form. The object-typed
 * IDtoMigrator.ToNext casts its argument and hands it to the private profile mapper. That mapper
 * copies plain settings one to one, passes option values through MigrationUtils.ConvertEquivalent,
 * and hands nested objects to ToNext overloads chosen by argument type. Nested overloads return
 * null for null input, so an absent V1 section stays absent in V2. The one real reshaping is in
 * the text style overload, which splits a single V1 decoration into separate emphasis, underline
 * and strikethrough fields.
 */
using Lornetec.CompareTool.Profiles.Serialization.V1;
using DtoV2 = Lornetec.CompareTool.Profiles.Serialization.V2;

namespace Lornetec.CompareTool.Profiles.Migration
{
    /// <summary>
    /// The class holds no fields and all conversion methods are static, so one instance can migrate
    /// any number of profiles.
    /// </summary>
    internal class DtoV1ToV2Migrator : IDtoMigrator
    {
        /// <summary>
        /// Schema version this migrator reads; the object it returns is a version 2 DTO.
        /// </summary>
        public int VersionFrom => 1;

        /// <summary>
        /// An argument that is not a RedlineProfileDtoV1 fails the cast with InvalidCastException,
        /// and a null argument ends in an exception too, because the profile mapper reads its
        /// members without a null check.
        /// </summary>
        object IDtoMigrator.ToNext(object redlineDto) => ToNext((RedlineProfileDtoV1)redlineDto);

        /// <summary>
        /// Unlike the nested overloads, this one has no null guard, so it must be given a real
        /// profile.
        /// </summary>
        private static DtoV2.RedlineProfileDtoV2 ToNext(RedlineProfileDtoV1 a)
        {
            // RedlineMarkupScheme and PowerPointRedlineSettings go through the ToNext overloads
            // below, while option values go through ConvertEquivalent with the V1 and V2 types
            // written out. ThreePaneShowComments and ExcelRedlineSettings get null, so a migrated
            // profile carries no value for either.
            return new DtoV2.RedlineProfileDtoV2
            {
                Name = a.Name,
                Created = a.Created,
                Updated = a.Updated,
                CompareBulletsAndNumberings = a.CompareBulletsAndNumberings,
                CompareTables = a.CompareTables,
                CompareImages = a.CompareImages,
                CompareTextBoxes = a.CompareTextBoxes,
                CompareHeaders = a.CompareHeaders,
                CompareFooters = a.CompareFooters,
                CompareCoverPage = a.CompareCoverPage,
                CompareHiddenText = a.CompareHiddenText,
                CompareTablesOfContents = a.CompareTablesOfContents,
                CompareWatermarks = a.CompareWatermarks,
                CompareMathEquations = a.CompareMathEquations,
                CompareFootnotesAndEndnotes = a.CompareFootnotesAndEndnotes,
                StyleChangesEnabled = a.StyleChangesEnabled,
                MovesEnabled = a.MovesEnabled,
                PreserveAcceptedComments = a.PreserveAcceptedComments,
                DefaultAuthorCustomOptionValue = a.DefaultAuthorCustomOptionValue,
                DefaultAuthorLauncherDropdownVisible = a.DefaultAuthorLauncherDropdownVisible,
                FilenameOutputFormat = a.FilenameOutputFormat,
                Enforced = a.Enforced,
                ComparisonResolution = MigrationUtils.ConvertEquivalent<ComparisonResolutionDtoV1, DtoV2.ComparisonResolutionDtoV2>(a.ComparisonResolution),
                CaseSensitivity = MigrationUtils.ConvertEquivalent<CaseSensitivityDtoV1, DtoV2.CaseSensitivityDtoV2>(a.CaseSensitivity),
                StyleChangeConfig = MigrationUtils.ConvertEquivalent<StyleChangeConfigDtoV1, DtoV2.StyleChangeConfigDtoV2>(a.StyleChangeConfig),
                CommentOption = MigrationUtils.ConvertEquivalent<RedlineCommentOptionDtoV1, DtoV2.RedlineCommentOptionDtoV2>(a.CommentOption),
                DefaultAuthorOption = MigrationUtils.ConvertEquivalent<RedlineDefaultAuthorOptionsDtoV1, DtoV2.RedlineDefaultAuthorOptionsDtoV2>(a.DefaultAuthorOption),
                DefaultSummaryPagePosition = MigrationUtils.ConvertEquivalent<SummaryPagePositionDtoV1, DtoV2.SummaryPagePositionDtoV2>(a.DefaultSummaryPagePosition),
                DefaultViewMode = MigrationUtils.ConvertEquivalent<ViewerViewModeDtoV1, DtoV2.ViewerViewModeDtoV2>(a.DefaultViewMode),
                DefaultTrackChangesBehaviour = MigrationUtils.ConvertEquivalent<RedlineTrackChangesBehaviourDtoV1, DtoV2.RedlineTrackChangesBehaviourDtoV2>(a.DefaultTrackChangesBehaviour),
                RedlineMarkupScheme = ToNext(a.RedlineMarkupScheme),
                PowerPointRedlineSettings = ToNext(a.PowerPointRedlineSettings),
                IgnoreRunnersInChangedPagesOnly = null, // We didn't store this in the older versions; having it disabled is the default.
                IgnoreChangesToQuotationMarks = null, // We didn't store this in the older versions; having it disabled is the default.
                IgnoreWhitespaceChanges = null, // We didn't store this in the older versions; having it disabled is the default.
                FlattenDynamicContent = null, // We didn't store this in the older versions; having it disabled is the default.
                ThreePaneShowComments = null,

                // Excel settings didn't exist in V1.
                ExcelRedlineSettings = null
            };
        }

        /// <summary>
        /// Copies each PowerPoint option unchanged; a null section yields null, not a settings
        /// object filled with defaults.
        /// </summary>
        private static DtoV2.PowerPointRedlineSettingsDtoV2 ToNext(PowerPointRedlineSettingsDtoV1 a)
        {
            if (a == null)
            {
                return null;
            }

            return new DtoV2.PowerPointRedlineSettingsDtoV2
            {
                ShowMatchesInGreyscale = a.ShowMatchesInGreyscale,
                AutoAdjustLayoutToResolveOverlappingEdits = a.AutoAdjustLayoutToResolveOverlappingEdits,
                ShowShapeMoves = a.ShowShapeMoves,
                ShapeMoveThreshold = a.ShapeMoveThreshold,
                CompareSpeakerNotes = a.CompareSpeakerNotes,
                CompareSlideNumbers = a.CompareSlideNumbers,
                CompareText = a.CompareText,
                CompareGroupedShapesAndSmartArt = a.CompareGroupedShapesAndSmartArt,
                CompareTables = a.CompareTables,
                CompareImages = a.CompareImages,
                CompareCharts = a.CompareCharts,
                CompareMasterSlide = a.CompareMasterSlide,
                CompareComments = a.CompareComments,
                CompareStyles = a.CompareStyles
            };
        }

        /// <summary>
        /// Each of the nine styles goes to the ToNext overload that matches its V1 type. Every
        /// nullable overload turns null into null, so a style missing in V1 is missing in V2.
        /// </summary>
        private static DtoV2.RedlineSettingsDtoV2? ToNext(RedlineSettingsDtoV1? a)
        {
            if (a == null)
            {
                return null;
            }

            return new DtoV2.RedlineSettingsDtoV2
            {
                TextDeletion = ToNext(a.TextDeletion),
                TextInsertion = ToNext(a.TextInsertion),
                TextMoveFrom = ToNext(a.TextMoveFrom),
                TextMoveTo = ToNext(a.TextMoveTo),
                CellDelete = ToNext(a.CellDelete),
                CellInsert = ToNext(a.CellInsert),
                CellMerge = ToNext(a.CellMerge),
                CellSplit = ToNext(a.CellSplit),
                RevisedLine = ToNext(a.RevisedLine),
            };
        }

        /// <summary>
        /// Internal rather than private, so other code in the assembly can convert a single text
        /// style. The two switches below derive Emphasis, Underline and Strikethrough from the one
        /// WordApiTextDecoration.
        /// </summary>
        internal static DtoV2.RedlineTextStyleDtoV2? ToNext(RedlineTextStyleDtoV1? textStyle)
        {
            if (textStyle == null)
            {
                return null;
            }

            // The discard arm makes this mapping total: only Bold and Italic produce an emphasis,
            // and every other decoration, including the underline and strikethrough ones, gives
            // None.
            DtoV2.TextEmphasisDtoV2 emphasis = textStyle.WordApiTextDecoration switch
            {
                WordMarkupTextDecorationDtoV1.Bold => DtoV2.TextEmphasisDtoV2.Bold,
                WordMarkupTextDecorationDtoV1.Italic => DtoV2.TextEmphasisDtoV2.Italic,
                _ => DtoV2.TextEmphasisDtoV2.None
            };

            // Both fields stay null unless one of the four line decorations matches, so Bold,
            // Italic or any other value leaves V2 with no underline or strikethrough setting, not
            // an explicit None.
            DtoV2.UnderlineStyleDtoV2? underline = null;
            DtoV2.StrikethroughStyleDtoV2? strikethrough = null;
            // Each line case sets both fields, the unused one to None. For example,
            // DoubleStrikethrough gives Emphasis None, Underline None and Strikethrough
            // DoubleLine, while Italic gives Emphasis Italic with both left null.
            switch (textStyle.WordApiTextDecoration)
            {
                case WordMarkupTextDecorationDtoV1.Underline:
                    underline = DtoV2.UnderlineStyleDtoV2.SingleLine;
                    strikethrough = DtoV2.StrikethroughStyleDtoV2.None;
                    break;

                case WordMarkupTextDecorationDtoV1.DoubleUnderline:
                    underline = DtoV2.UnderlineStyleDtoV2.DoubleLine;
                    strikethrough = DtoV2.StrikethroughStyleDtoV2.None;
                    break;

                case WordMarkupTextDecorationDtoV1.Strikethrough:
                    underline = DtoV2.UnderlineStyleDtoV2.None;
                    strikethrough = DtoV2.StrikethroughStyleDtoV2.SingleLine;
                    break;

                case WordMarkupTextDecorationDtoV1.DoubleStrikethrough:
                    underline = DtoV2.UnderlineStyleDtoV2.None;
                    strikethrough = DtoV2.StrikethroughStyleDtoV2.DoubleLine;
                    break;
            }

            return new DtoV2.RedlineTextStyleDtoV2
            {
                Emphasis = emphasis,
                Underline = underline,
                Strikethrough = strikethrough,
                TextColor = textStyle.TextColor,
                HighlightColour = textStyle.HighlightColour
            };
        }

        private static DtoV2.RedlineHighlightStyleDtoV2? ToNext(RedlineHighlightStyleDtoV1? a)
        {
            if (a == null)
            {
                return null;
            }

            return new DtoV2.RedlineHighlightStyleDtoV2
            {
                HighlightColor = a.HighlightColor
            };
        }

        /// <summary>
        /// Mark is converted with the same ConvertEquivalent call used for the profile's option
        /// values.
        /// </summary>
        private static DtoV2.RedlineRevisedLineStyleDtoV2? ToNext(RedlineRevisedLineStyleDtoV1? a)
        {
            if (a == null)
            {
                return null;
            }

            return new DtoV2.RedlineRevisedLineStyleDtoV2
            {
                Mark = MigrationUtils.ConvertEquivalent<WordMarkupRevisedLineMarkDtoV1, DtoV2.WordMarkupRevisedLineMarkDtoV2>(a.Mark),
            };
        }
    }
}
