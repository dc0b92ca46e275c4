/*
 * Converts in-memory redline profile settings into the version 2 serialized shape. ToContainerV2
 * wraps the sequence in a container stamped with version 2, and ToDtoV2 maps each profile into a
 * RedlineProfileDtoV2. Compared with the V1 mapping, it also writes ThreePaneShowComments,
 * FlattenDynamicContent, IgnoreChangesToQuotationMarks, IgnoreRunnersInChangedPagesOnly and
 * ExcelRedlineSettings, and it uses V2 DTO types for the nested markup scheme and PowerPoint
 * settings. Enum-like and config values go through MigrationUtils.ConvertEquivalent into their V2
 * counterparts, while plain values are copied as they are.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Common.Settings;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.Profiles.Migration;

namespace Lornetec.CompareTool.Profiles.Serialization.V2
{
    internal static class RedlineProfileDtoV2Extensions
    {
        /// <summary>
        /// The Select is lazy, so ToDtoV2 runs again on every enumeration of Profiles, and each
        /// pass stamps a new Updated value. A null profiles sequence throws ArgumentNullException
        /// here rather than later.
        /// </summary>
        internal static RedlineProfilesContainerV2 ToContainerV2(this IEnumerable<RedlineProfileSettings> profiles)
        {
            return new RedlineProfilesContainerV2
            {
                Version = 2,
                Profiles = profiles.Select(p => p.ToDtoV2())
            };
        }

        /// <summary>
        /// A setting added to RedlineProfileSettings is only persisted in this format once a
        /// matching DTO member is assigned here. Otherwise that DTO member keeps its type's default
        /// when serialized.
        /// </summary>
        internal static RedlineProfileDtoV2 ToDtoV2(this RedlineProfileSettings redlineProfileSettings)
        {
            // Created is preserved when the profile already has one and otherwise set to the
            // current UTC time, while Updated is always the current UTC time. For example, a
            // profile created earlier and converted now keeps its original Created but gets a new
            // Updated. Version 2 is written both here and on the container. The nested markup,
            // PowerPoint and Excel settings are each converted through the From method of their
            // own V2 DTO.
            return new RedlineProfileDtoV2
            {
                Name = redlineProfileSettings.Name,
                Version = 2,
                Created = redlineProfileSettings.Created ?? System.DateTime.UtcNow,
                Updated = System.DateTime.UtcNow,
                ComparisonResolution = MigrationUtils.ConvertEquivalent<ComparisonResolution, ComparisonResolutionDtoV2>(redlineProfileSettings.ComparisonResolution),
                CaseSensitivity = MigrationUtils.ConvertEquivalent<CaseSensitivity, CaseSensitivityDtoV2>(redlineProfileSettings.CaseSensitivity),
                CompareBulletsAndNumberings = redlineProfileSettings.CompareBulletsAndNumberings,
                CompareTables = redlineProfileSettings.CompareTables,
                CompareImages = redlineProfileSettings.CompareImages,
                CompareTextBoxes = redlineProfileSettings.CompareTextBoxes,
                CompareHeaders = redlineProfileSettings.CompareHeaders,
                CompareFooters = redlineProfileSettings.CompareFooters,
                CompareCoverPage = redlineProfileSettings.CompareCoverPage,
                CompareHiddenText = redlineProfileSettings.CompareHiddenText,
                ThreePaneShowComments = redlineProfileSettings.ThreePaneShowComments,
                CompareTablesOfContents = redlineProfileSettings.CompareTablesOfContents,
                CompareWatermarks = redlineProfileSettings.CompareWatermarks,
                CompareMathEquations = redlineProfileSettings.CompareMathEquations,
                CompareFootnotesAndEndnotes = redlineProfileSettings.CompareFootnotesAndEndnotes,
                StyleChangesEnabled = redlineProfileSettings.StyleChangesEnabled,
                StyleChangeConfig = MigrationUtils.ConvertEquivalent<StyleChangeConfig, StyleChangeConfigDtoV2>(redlineProfileSettings.StyleChangeConfig),
                CommentOption = MigrationUtils.ConvertEquivalent<RedlineCommentOption, RedlineCommentOptionDtoV2>(redlineProfileSettings.CommentOption),
                PreserveAcceptedComments = redlineProfileSettings.PreserveAcceptedComments,
                DefaultAuthorOption = MigrationUtils.ConvertEquivalent<RedlineDefaultAuthorOptions, RedlineDefaultAuthorOptionsDtoV2>(redlineProfileSettings.DefaultAuthorOption),
                DefaultAuthorCustomOptionValue = redlineProfileSettings.DefaultAuthorCustomOptionValue,
                DefaultAuthorLauncherDropdownVisible = redlineProfileSettings.DefaultAuthorLauncherDropdownVisible,
                DefaultSummaryPagePosition = MigrationUtils.ConvertEquivalent<SummaryPagePosition, SummaryPagePositionDtoV2>(redlineProfileSettings.DefaultSummaryPagePosition),
                DefaultViewMode = MigrationUtils.ConvertEquivalent<ViewerViewMode, ViewerViewModeDtoV2>(redlineProfileSettings.DefaultViewMode),
                DefaultTrackChangesBehaviour = MigrationUtils.ConvertEquivalent<RedlineTrackChangesBehaviour, RedlineTrackChangesBehaviourDtoV2>(redlineProfileSettings.DefaultTrackChangesBehaviour),
                MovesEnabled = redlineProfileSettings.MovesEnabled,
                FlattenDynamicContent = redlineProfileSettings.FlattenDynamicContent,
                IgnoreChangesToQuotationMarks = redlineProfileSettings.IgnoreChangesToQuotationMarks,
                IgnoreRunnersInChangedPagesOnly = redlineProfileSettings.IgnoreRunnersInChangedPagesOnly,
                RedlineMarkupScheme = RedlineSettingsDtoV2.From(redlineProfileSettings.RedlineMarkupScheme),
                FilenameOutputFormat = redlineProfileSettings.FilenameOutputFormat,
                PowerPointRedlineSettings =
                    PowerPointRedlineSettingsDtoV2.From(redlineProfileSettings.PowerPointRedlineSettings),
                ExcelRedlineSettings = ExcelRedlineSettingsDtoV2.From(redlineProfileSettings.ExcelRedlineSettings),
            };
        }
    }
}
