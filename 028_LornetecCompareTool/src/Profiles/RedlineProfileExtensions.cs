/*
 * Converts in-memory RedlineProfileSettings into the serialization objects for saved profiles: a
 * V3 container and V3 profiles whose nested settings, styles and enums are V2 DTO types.
 * ToLatestContainerDto maps each profile through ToLatestDto. That method copies plain fields one
 * to one and passes each nested Docx settings object to a private ToLatestDto overload, chosen by
 * the static type of the value. Enum values move between model and DTO enums through
 * MigrationUtils.ConvertEquivalent. Values are copied as they are, with no validation or
 * defaulting here.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.Profiles.Migration;
using Lornetec.CompareTool.Profiles.Serialization.V3;

namespace Lornetec.CompareTool.Profiles;

internal static class RedlineProfileExtensions
{
    // This is a temporary method used for migrating the legacy profiles to the new container Dto version
    public static RedlineProfilesContainerDtoV3 ToLatestContainerDto(this IEnumerable<RedlineProfileSettings> redlineProfiles)
    {
        // Select is deferred, so profiles are converted only when Profiles is enumerated, and
        // again on each enumeration. A change to the source sequence before then shows up in the
        // result.
        return new RedlineProfilesContainerDtoV3
        {
            Profiles = redlineProfiles.Select(ToLatestDto)
        };
    }

    // Note - This is required to migrate a user's saved redline profile from V1 to V3, prior to V2 being removed as it's absent in profiles from V1.
    public static RedlineProfileDtoV3 ToLatestDto(this RedlineProfileSettings redlineProfile)
    {
        // Plain values are copied field for field into matching names. The enum and nested-object
        // members at the end go through conversions, since the DTOs use their own V2 types rather
        // than the model types.
        return new RedlineProfileDtoV3
        {
            Name = redlineProfile.Name,
            Created = redlineProfile.Created,
            Updated = redlineProfile.Updated,
            CompareBulletsAndNumberings = redlineProfile.CompareBulletsAndNumberings,
            CompareTables = redlineProfile.CompareTables,
            CompareImages = redlineProfile.CompareImages,
            CompareTextBoxes = redlineProfile.CompareTextBoxes,
            CompareHeaders = redlineProfile.CompareHeaders,
            CompareFooters = redlineProfile.CompareFooters,
            CompareCoverPage = redlineProfile.CompareCoverPage,
            CompareHiddenText = redlineProfile.CompareHiddenText,
            CompareTablesOfContents = redlineProfile.CompareTablesOfContents,
            CompareWatermarks = redlineProfile.CompareWatermarks,
            CompareMathEquations = redlineProfile.CompareMathEquations,
            CompareFootnotesAndEndnotes = redlineProfile.CompareFootnotesAndEndnotes,
            CompareFootnoteNumbering = redlineProfile.CompareFootnoteNumbering,
            FlattenDynamicContent = redlineProfile.FlattenDynamicContent,
            IgnoreChangesToQuotationMarks = redlineProfile.IgnoreChangesToQuotationMarks,
            IgnoreWhitespaceChanges = redlineProfile.IgnoreWhitespaceChanges,
            IgnoreRunnersInChangedPagesOnly = redlineProfile.IgnoreRunnersInChangedPagesOnly,
            DeduplicateHeaderFooterChanges = redlineProfile.DeduplicateHeaderFooterChanges,
            ShowChangesReport = redlineProfile.ShowChangesReport,
            StyleChangesEnabled = redlineProfile.StyleChangesEnabled,
            PreserveAcceptedComments = redlineProfile.PreserveAcceptedComments,
            DefaultAuthorCustomOptionValue = redlineProfile.DefaultAuthorCustomOptionValue,
            DefaultAuthorLauncherDropdownVisible = redlineProfile.DefaultAuthorLauncherDropdownVisible,
            MovesEnabled = redlineProfile.MovesEnabled,
            DetectMovesIntoLargerEdits = redlineProfile.DetectMovesIntoLargerEdits,
            Enforced = redlineProfile.Enforced,
            
            // Conversions of profile types -> Profiles.Serialization
            StyleChangeConfig = MigrationUtils.ConvertEquivalent<StyleChangeConfig, Serialization.V2.StyleChangeConfigDtoV2>(redlineProfile.StyleChangeConfig),
            CommentOption = MigrationUtils.ConvertEquivalent<RedlineCommentOption, Serialization.V2.RedlineCommentOptionDtoV2>(redlineProfile.CommentOption),
            ComparisonResolution = MigrationUtils.ConvertEquivalent<ComparisonResolution, Serialization.V2.ComparisonResolutionDtoV2>(redlineProfile.ComparisonResolution),
            CaseSensitivity = MigrationUtils.ConvertEquivalent<CaseSensitivity, Serialization.V2.CaseSensitivityDtoV2>(redlineProfile.CaseSensitivity),
            DefaultAuthorOption = MigrationUtils.ConvertEquivalent<RedlineDefaultAuthorOptions, Serialization.V2.RedlineDefaultAuthorOptionsDtoV2>(redlineProfile.DefaultAuthorOption),
            DefaultTrackChangesBehaviour = MigrationUtils.ConvertEquivalent<RedlineTrackChangesBehaviour, Serialization.V2.RedlineTrackChangesBehaviourDtoV2>(redlineProfile.DefaultTrackChangesBehaviour),
            
            // Conversions of types defined in Docx -> Profiles.Serialization
            PowerPointRedlineSettings = redlineProfile.PowerPointRedlineSettings.ToLatestDto(),
            ExcelRedlineSettings = redlineProfile.ExcelRedlineSettings.ToLatestDto(),
            RedlineMarkupScheme = redlineProfile.RedlineMarkupScheme.ToLatestDto(),
        };
    }

    /// <summary>
    /// Copies each PowerPoint option one to one. The one name change is the model's
    /// CompareTextStyling, which is stored as CompareStyles, so any code reading the DTO must use
    /// that name.
    /// </summary>
    private static Serialization.V2.PowerPointRedlineSettingsDtoV2 ToLatestDto(this Docx.Common.Settings.PowerPointRedlineSettings powerPointSettings)
    {
        return new Serialization.V2.PowerPointRedlineSettingsDtoV2
        {
            ShowMatchesInGreyscale = powerPointSettings.ShowMatchesInGreyscale,
            AutoAdjustLayoutToResolveOverlappingEdits = powerPointSettings.AutoAdjustLayoutToResolveOverlappingEdits,
            ShowShapeMoves = powerPointSettings.ShowShapeMoves,
            ShapeMoveThreshold = powerPointSettings.ShapeMoveThreshold,
            CompareSpeakerNotes = powerPointSettings.CompareSpeakerNotes,
            CompareSlideNumbers = powerPointSettings.CompareSlideNumbers,
            CompareText = powerPointSettings.CompareText,
            CompareGroupedShapesAndSmartArt = powerPointSettings.CompareGroupedShapesAndSmartArt,
            CompareTables = powerPointSettings.CompareTables,
            CompareImages = powerPointSettings.CompareImages,
            CompareCharts = powerPointSettings.CompareCharts,
            CompareMasterSlide = powerPointSettings.CompareMasterSlide,
            CompareComments = powerPointSettings.CompareComments,
            CompareStyles = powerPointSettings.CompareTextStyling
        };
    }
    
    /// <summary>
    /// Only the compare type needs an enum conversion. The model's MarkupSettings is not part of
    /// this DTO, so Excel colours and text styles are not stored through this path.
    /// </summary>
    private static Serialization.V2.ExcelRedlineSettingsDtoV2 ToLatestDto(this Docx.Common.Settings.ExcelRedlineSettings excelSettings)
    {
        return new Serialization.V2.ExcelRedlineSettingsDtoV2
        {
            RedlineCompareType = MigrationUtils.ConvertEquivalent<Docx.Common.Settings.ExcelRedlineCompareType, Serialization.V2.ExcelRedlineCompareTypeDtoV2>(excelSettings.RedlineCompareType),
            FormulaChangeNotesVisible = excelSettings.FormulaChangeNotesVisible,
            DetectColumnEdits = excelSettings.DetectColumnEdits,
            DetectRowEdits = excelSettings.DetectRowEdits,
            MaximumCellEditsPerSheet = excelSettings.MaximumCellEditsPerSheet,
            ShowMatchesInGreyscale = excelSettings.ShowMatchesInGreyscale,
            IsExcelMaximumChangesPerSheetEnabled = excelSettings.IsExcelMaximumChangesPerSheetEnabled
        };
    }

    /// <summary>
    /// Each of the nine markup entries goes to the ToLatestDto overload matching its type. Text
    /// entries map through the text-style overload, and the cell highlight entries map through the
    /// highlight overload.
    /// </summary>
    private static Serialization.V2.RedlineSettingsDtoV2 ToLatestDto(this Docx.Common.Settings.RedlineSettings markupScheme)
    {
        return new Serialization.V2.RedlineSettingsDtoV2
        {
            TextDeletion = markupScheme.TextDeletion.ToLatestDto(),
            TextInsertion = markupScheme.TextInsertion.ToLatestDto(),
            TextMoveFrom = markupScheme.TextMoveFrom.ToLatestDto(),
            TextMoveTo = markupScheme.TextMoveTo.ToLatestDto(),
            CellDelete = markupScheme.CellDelete.ToLatestDto(),
            CellInsert = markupScheme.CellInsert.ToLatestDto(),
            CellMerge = markupScheme.CellMerge.ToLatestDto(),
            CellSplit = markupScheme.CellSplit.ToLatestDto(),
            RevisedLine = markupScheme.RevisedLine.ToLatestDto(),
        };
    }

    /// <summary>
    /// Emphasis, underline and strikethrough are enum conversions. Both colours are copied as they
    /// are, including a null TextColor, which the Excel path elsewhere turns into black only when
    /// building cell styles.
    /// </summary>
    private static Serialization.V2.RedlineTextStyleDtoV2 ToLatestDto(this Docx.Common.Settings.RedlineTextStyle textStyle)
    {
        return new Serialization.V2.RedlineTextStyleDtoV2
        {
            Emphasis = MigrationUtils.ConvertEquivalent<Docx.Common.Settings.TextEmphasis, Serialization.V2.TextEmphasisDtoV2>(textStyle.Emphasis),
            Underline = MigrationUtils.ConvertEquivalent<Docx.Common.Settings.UnderlineStyle, Serialization.V2.UnderlineStyleDtoV2>(textStyle.Underline),
            Strikethrough = MigrationUtils.ConvertEquivalent<Docx.Common.Settings.StrikethroughStyle, Serialization.V2.StrikethroughStyleDtoV2>(textStyle.Strikethrough),
            HighlightColour = textStyle.HighlightColour,
            TextColor = textStyle.TextColor,
        };
    }
    
    /// <summary>
    /// A highlight style carries only its colour, so this is the whole conversion.
    /// </summary>
    private static Serialization.V2.RedlineHighlightStyleDtoV2 ToLatestDto(this Docx.Common.Settings.RedlineHighlightStyle highlightStyle)
    {
        return new Serialization.V2.RedlineHighlightStyleDtoV2
        {
            HighlightColor = highlightStyle.HighlightColor,
        };
    }

    /// <summary>
    /// The converted mark is unwrapped with Value before it is assigned, because the DTO's Mark
    /// property takes the value directly rather than the wrapper.
    /// </summary>
    private static Serialization.V2.RedlineRevisedLineStyleDtoV2 ToLatestDto(this Docx.Common.Settings.RedlineRevisedLineStyle revisedLineStyle)
    {
        return new Serialization.V2.RedlineRevisedLineStyleDtoV2
        {
            Mark = MigrationUtils.ConvertEquivalent<Docx.Common.Settings.WordMarkupRevisedLineMark, Serialization.V2.WordMarkupRevisedLineMarkDtoV2>(revisedLineStyle.Mark).Value
        };
    }
}
