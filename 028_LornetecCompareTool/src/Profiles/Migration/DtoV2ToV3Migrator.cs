/*
 * Carries a version 2 redline profile DTO forward to version 3 by setting every V3 property from
 * the V2 property of the same name. Nothing is reshaped or defaulted here. Nested settings such as
 * RedlineMarkupScheme, PowerPointRedlineSettings and ExcelRedlineSettings, and option values such
 * as StyleChangeConfig, are assigned without the ToNext or ConvertEquivalent steps used in the V1
 * to V2 migration.
 */
using DtoV2 = Lornetec.CompareTool.Profiles.Serialization.V2;
using DtoV3 = Lornetec.CompareTool.Profiles.Serialization.V3;

namespace Lornetec.CompareTool.Profiles.Migration
{
    internal class DtoV2ToV3Migrator : IDtoMigrator
    {
        /// <summary>
        /// Schema version this migrator reads; the object it returns is a RedlineProfileDtoV3.
        /// </summary>
        public int VersionFrom => 2;

        /// <summary>
        /// An argument that is not a V2 profile fails the cast. A null argument fails once the
        /// mapper reads its first member.
        /// </summary>
        object IDtoMigrator.ToNext(object redlineDto) => ToNext((DtoV2.RedlineProfileDtoV2)redlineDto);

        /// <summary>
        /// There is no null check and no computed value, so each V2 field reaches V3 as it is.
        /// Nulls are kept too, including the options that V1 to V2 migration sets to null.
        /// </summary>
        private static DtoV3.RedlineProfileDtoV3 ToNext(DtoV2.RedlineProfileDtoV2 a)
        {
            return new DtoV3.RedlineProfileDtoV3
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
                CompareFootnoteNumbering = a.CompareFootnoteNumbering,
                FlattenDynamicContent = a.FlattenDynamicContent,
                IgnoreChangesToQuotationMarks = a.IgnoreChangesToQuotationMarks,
                IgnoreWhitespaceChanges = a.IgnoreWhitespaceChanges,
                IgnoreRunnersInChangedPagesOnly = a.IgnoreRunnersInChangedPagesOnly,
                DeduplicateHeaderFooterChanges = a.DeduplicateHeaderFooterChanges,
                ShowChangesReport = a.ShowChangesReport,
                StyleChangesEnabled = a.StyleChangesEnabled,
                StyleChangeConfig = a.StyleChangeConfig,
                CommentOption = a.CommentOption,
                PreserveAcceptedComments = a.PreserveAcceptedComments,
                ComparisonResolution = a.ComparisonResolution,
                CaseSensitivity = a.CaseSensitivity,
                DefaultAuthorOption = a.DefaultAuthorOption,
                DefaultAuthorCustomOptionValue = a.DefaultAuthorCustomOptionValue,
                DefaultAuthorLauncherDropdownVisible = a.DefaultAuthorLauncherDropdownVisible,
                DefaultTrackChangesBehaviour = a.DefaultTrackChangesBehaviour,
                MovesEnabled = a.MovesEnabled,
                DetectMovesIntoLargerEdits = a.DetectMovesIntoLargerEdits,
                RedlineMarkupScheme = a.RedlineMarkupScheme,
                PowerPointRedlineSettings = a.PowerPointRedlineSettings,
                ExcelRedlineSettings = a.ExcelRedlineSettings,
                Enforced = a.Enforced
            };
        }
    }
}
