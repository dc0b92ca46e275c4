/*
 * Converts in-memory redline profile settings into the version 1 serialized shape. ToContainerV1
 * wraps a sequence of profiles in a container stamped with version 1, and ToDtoV1 maps one profile
 * field by field into a RedlineProfileDtoV1. Enum-like and config values pass through
 * MigrationUtils.ConvertEquivalent into their V1 DTO counterparts, while booleans and strings are
 * copied directly. Timestamps are filled in at conversion time, so the output depends on when the
 * DTOs are actually produced.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Common.Settings;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.Profiles.Migration;

namespace Lornetec.CompareTool.Profiles.Serialization.V1;

internal static class RedlineProfileDtoV1Extensions
{
    /// <summary>
    /// Select is deferred, so no profile is converted here: ToDtoV1 runs each time the returned
    /// Profiles sequence is enumerated, and each run stamps a fresh Updated time. For example,
    /// serializing the same container twice can write two different Updated values. A null profiles
    /// argument makes Select throw ArgumentNullException immediately.
    /// </summary>
    internal static RedlineProfilesContainerV1 ToContainerV1(this IEnumerable<RedlineProfileSettings> profiles)
    {
        return new RedlineProfilesContainerV1
        {
            Version = 1,
            Profiles = profiles
                .Select(p => p.ToDtoV1())
        };
    }

    /// <summary>
    /// The V1 DTO has no members for ThreePaneShowComments, FlattenDynamicContent,
    /// IgnoreChangesToQuotationMarks, IgnoreRunnersInChangedPagesOnly or ExcelRedlineSettings, so
    /// those values on the settings object are not written by this mapping.
    /// </summary>
    internal static RedlineProfileDtoV1 ToDtoV1(this RedlineProfileSettings redlineProfileSettings)
    {
        // Created keeps the profile's own value when present and otherwise takes the current UTC
        // time, while Updated is always the current UTC time. A profile with no Created value
        // therefore gets Created and Updated from two reads of the clock taken moments apart.
        // Version is set on each DTO as well as on the container.
        // PowerPointRedlineSettingsDto.From reads its argument directly, so
        // PowerPointRedlineSettings must not be null here.
        return new RedlineProfileDtoV1
        {
            Name = redlineProfileSettings.Name,
            Version = 1,
            Created = redlineProfileSettings.Created ?? System.DateTime.UtcNow,
            Updated = System.DateTime.UtcNow,
            ComparisonResolution = MigrationUtils.ConvertEquivalent<ComparisonResolution, ComparisonResolutionDtoV1>(redlineProfileSettings.ComparisonResolution),
            CaseSensitivity = MigrationUtils.ConvertEquivalent<CaseSensitivity, CaseSensitivityDtoV1>(redlineProfileSettings.CaseSensitivity),
            CompareBulletsAndNumberings = redlineProfileSettings.CompareBulletsAndNumberings,
            CompareTables = redlineProfileSettings.CompareTables,
            CompareImages = redlineProfileSettings.CompareImages,
            CompareTextBoxes = redlineProfileSettings.CompareTextBoxes,
            CompareHeaders = redlineProfileSettings.CompareHeaders,
            CompareFooters = redlineProfileSettings.CompareFooters,
            CompareCoverPage = redlineProfileSettings.CompareCoverPage,
            CompareHiddenText = redlineProfileSettings.CompareHiddenText,
            CompareTablesOfContents = redlineProfileSettings.CompareTablesOfContents,
            CompareWatermarks = redlineProfileSettings.CompareWatermarks,
            CompareMathEquations = redlineProfileSettings.CompareMathEquations,
            CompareFootnotesAndEndnotes = redlineProfileSettings.CompareFootnotesAndEndnotes,
            StyleChangesEnabled = redlineProfileSettings.StyleChangesEnabled,
            StyleChangeConfig = MigrationUtils.ConvertEquivalent<StyleChangeConfig, StyleChangeConfigDtoV1>(redlineProfileSettings.StyleChangeConfig),
            CommentOption = MigrationUtils.ConvertEquivalent<RedlineCommentOption, RedlineCommentOptionDtoV1>(redlineProfileSettings.CommentOption),
            PreserveAcceptedComments = redlineProfileSettings.PreserveAcceptedComments,
            DefaultAuthorOption = MigrationUtils.ConvertEquivalent<RedlineDefaultAuthorOptions, RedlineDefaultAuthorOptionsDtoV1>(redlineProfileSettings.DefaultAuthorOption),
            DefaultAuthorCustomOptionValue = redlineProfileSettings.DefaultAuthorCustomOptionValue,
            DefaultAuthorLauncherDropdownVisible = redlineProfileSettings.DefaultAuthorLauncherDropdownVisible,
            DefaultSummaryPagePosition = MigrationUtils.ConvertEquivalent<SummaryPagePosition, SummaryPagePositionDtoV1>(redlineProfileSettings.DefaultSummaryPagePosition),
            DefaultViewMode = MigrationUtils.ConvertEquivalent<ViewerViewMode, ViewerViewModeDtoV1>(redlineProfileSettings.DefaultViewMode),
            DefaultTrackChangesBehaviour = MigrationUtils.ConvertEquivalent<RedlineTrackChangesBehaviour, RedlineTrackChangesBehaviourDtoV1>(redlineProfileSettings.DefaultTrackChangesBehaviour),
            MovesEnabled = redlineProfileSettings.MovesEnabled,
            RedlineMarkupScheme = RedlineSettingsDto.From(redlineProfileSettings.RedlineMarkupScheme),
            FilenameOutputFormat = redlineProfileSettings.FilenameOutputFormat,
            PowerPointRedlineSettings = PowerPointRedlineSettingsDto.From(
                redlineProfileSettings.PowerPointRedlineSettings)
        };
    }
}
