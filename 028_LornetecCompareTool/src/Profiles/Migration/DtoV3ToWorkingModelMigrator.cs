/*
 * Converts a version-3 redline profile DTO into the working RedlineProfileSettings model, which is
 * the last step of the profile migration chain. Each nullable DTO value that is missing falls back
 * to the same property on a freshly constructed default object. Enum values are mapped between DTO
 * and model enums by MigrationUtils.ConvertEquivalent. The nested PowerPoint, Excel and
 * markup-scheme sections, and the styles inside the markup scheme, each go through their own
 * ToNext overload. The untyped interface entry point casts its argument and hands it to the
 * top-level overload.
 */
using Lornetec.CompareTool.Profiles.Serialization;
using RedlineProfileDtoV4 = Lornetec.CompareTool.Profiles.Serialization.V3.RedlineProfileDtoV3;
using PowerPointRedlineSettingsDtoV3 = Lornetec.CompareTool.Profiles.Serialization.V2.PowerPointRedlineSettingsDtoV2;
using ExcelRedlineSettingsDto = Lornetec.CompareTool.Profiles.Serialization.V2.ExcelRedlineSettingsDtoV2;
using DesktopRedlineSettingsDto = Lornetec.CompareTool.Profiles.Serialization.V2.RedlineSettingsDtoV2;
using Lornetec.Docx.Common.Settings;

namespace Lornetec.CompareTool.Profiles.Migration;

internal class DtoV3ToWorkingModelMigrator : IDtoMigrator
{
    /// <summary>
    /// RedlineProfileMigrator asserts that the migrator in slot i-1 reports VersionFrom == i, so
    /// this value must match this migrator's third position in that list.
    /// </summary>
    public int VersionFrom => 3;

    /// <summary>
    /// The cast throws InvalidCastException if the previous step in the chain produced anything
    /// other than the V3 DTO, which the alias RedlineProfileDtoV4 names here.
    /// </summary>
    object IDtoMigrator.ToNext(object redlineDto) => ToNext((RedlineProfileDtoV4) redlineDto);

    private static RedlineProfileSettings ToNext(RedlineProfileDtoV4 dtoV4)
    {
        // A new instance supplies the current defaults for any field absent from the stored
        // profile. For example, a V3 file with no CompareTables value gets defaults.CompareTables.
        var defaults = new RedlineProfileSettings();
        // Name is the only string field, and null becomes an empty string. Created and Updated are
        // copied as they are, with no fallback.
        var migratedSettings = new RedlineProfileSettings
        {
            Name = dtoV4.Name ?? string.Empty,
            Created = dtoV4.Created,
            Updated = dtoV4.Updated,
            // Any new getters check against defaults of latest version properties
            CompareBulletsAndNumberings = dtoV4.CompareBulletsAndNumberings ?? defaults.CompareBulletsAndNumberings,
            CompareTables = dtoV4.CompareTables ?? defaults.CompareTables,
            CompareImages = dtoV4.CompareImages ?? defaults.CompareImages,
            CompareTextBoxes = dtoV4.CompareTextBoxes ?? defaults.CompareTextBoxes,
            CompareHeaders = dtoV4.CompareHeaders ?? defaults.CompareHeaders,
            CompareFooters = dtoV4.CompareFooters ?? defaults.CompareFooters,
            CompareCoverPage = dtoV4.CompareCoverPage ?? defaults.CompareCoverPage,
            CompareHiddenText = dtoV4.CompareHiddenText ?? defaults.CompareHiddenText,
            CompareTablesOfContents = dtoV4.CompareTablesOfContents ?? defaults.CompareTablesOfContents,
            CompareWatermarks = dtoV4.CompareWatermarks ?? defaults.CompareWatermarks,
            CompareMathEquations = dtoV4.CompareMathEquations ?? defaults.CompareMathEquations,
            CompareFootnotesAndEndnotes = dtoV4.CompareFootnotesAndEndnotes ?? defaults.CompareFootnotesAndEndnotes,
            CompareFootnoteNumbering = dtoV4.CompareFootnoteNumbering ?? defaults.CompareFootnoteNumbering,
            StyleChangesEnabled = dtoV4.StyleChangesEnabled ?? defaults.StyleChangesEnabled,
            PreserveAcceptedComments = dtoV4.PreserveAcceptedComments ?? defaults.PreserveAcceptedComments,
            DefaultAuthorCustomOptionValue = dtoV4.DefaultAuthorCustomOptionValue ?? defaults.DefaultAuthorCustomOptionValue,
            DefaultAuthorLauncherDropdownVisible = dtoV4.DefaultAuthorLauncherDropdownVisible ?? defaults.DefaultAuthorLauncherDropdownVisible,
            MovesEnabled = dtoV4.MovesEnabled ?? defaults.MovesEnabled,
            DetectMovesIntoLargerEdits = dtoV4.DetectMovesIntoLargerEdits ?? defaults.DetectMovesIntoLargerEdits,
            Enforced = dtoV4.Enforced ?? defaults.Enforced,
            FlattenDynamicContent = dtoV4.FlattenDynamicContent ?? defaults.FlattenDynamicContent,
            IgnoreChangesToQuotationMarks = dtoV4.IgnoreChangesToQuotationMarks ?? defaults.IgnoreChangesToQuotationMarks,
            IgnoreWhitespaceChanges = dtoV4.IgnoreWhitespaceChanges ?? defaults.IgnoreWhitespaceChanges,
            IgnoreRunnersInChangedPagesOnly = dtoV4.IgnoreRunnersInChangedPagesOnly ?? defaults.IgnoreRunnersInChangedPagesOnly,
            DeduplicateHeaderFooterChanges = dtoV4.DeduplicateHeaderFooterChanges ?? defaults.DeduplicateHeaderFooterChanges,
            ShowChangesReport = dtoV4.ShowChangesReport ?? defaults.ShowChangesReport,
            StripPdfLineNumbers = dtoV4.StripPdfLineNumbers ?? defaults.StripPdfLineNumbers,
            ComparisonResolution =
                MigrationUtils.ConvertEquivalent(dtoV4.ComparisonResolution, defaults.ComparisonResolution),
            CaseSensitivity = MigrationUtils.ConvertEquivalent(dtoV4.CaseSensitivity, defaults.CaseSensitivity),
            StyleChangeConfig =
                MigrationUtils.ConvertEquivalent(dtoV4.StyleChangeConfig, defaults.StyleChangeConfig),
            CommentOption =
                MigrationUtils.ConvertEquivalent(dtoV4.CommentOption, defaults.CommentOption),
            DefaultAuthorOption =
                MigrationUtils.ConvertEquivalent(dtoV4.DefaultAuthorOption, defaults.DefaultAuthorOption),
            DefaultTrackChangesBehaviour = MigrationUtils.ConvertEquivalent(dtoV4.DefaultTrackChangesBehaviour,
                defaults.DefaultTrackChangesBehaviour),
            PowerPointRedlineSettings = ToNext(dtoV4.PowerPointRedlineSettings),
            ExcelRedlineSettings = ToNext(dtoV4.ExcelRedlineSettings),
            RedlineMarkupScheme = ToNext(dtoV4.RedlineMarkupScheme)
        };

        return migratedSettings;
    }

    /// <summary>
    /// When the whole PowerPoint section is null, the ?. operator makes every right-hand expression
    /// null, so every property takes its default. CompareStyles from the DTO feeds
    /// CompareTextStyling in the model.
    /// </summary>
    private static PowerPointRedlineSettings ToNext(PowerPointRedlineSettingsDtoV3? redlineDto)
    {
        // This default is used per property, so a partly filled section keeps its stored values
        // and fills only the gaps.
        var defaults = new PowerPointRedlineSettings();

        return new PowerPointRedlineSettings
        {
            ShowMatchesInGreyscale = redlineDto?.ShowMatchesInGreyscale ?? defaults.ShowMatchesInGreyscale,
            AutoAdjustLayoutToResolveOverlappingEdits = redlineDto?.AutoAdjustLayoutToResolveOverlappingEdits ??
                                                        defaults.AutoAdjustLayoutToResolveOverlappingEdits,
            ShowShapeMoves = redlineDto?.ShowShapeMoves ?? defaults.ShowShapeMoves,
            ShapeMoveThreshold = redlineDto?.ShapeMoveThreshold ?? defaults.ShapeMoveThreshold,
            CompareSpeakerNotes = redlineDto?.CompareSpeakerNotes ?? defaults.CompareSpeakerNotes,
            CompareSlideNumbers = redlineDto?.CompareSlideNumbers ?? defaults.CompareSlideNumbers,
            CompareText = redlineDto?.CompareText ?? defaults.CompareText,
            CompareGroupedShapesAndSmartArt =
                redlineDto?.CompareGroupedShapesAndSmartArt ?? defaults.CompareGroupedShapesAndSmartArt,
            CompareTables = redlineDto?.CompareTables ?? defaults.CompareTables,
            CompareImages = redlineDto?.CompareImages ?? defaults.CompareImages,
            CompareCharts = redlineDto?.CompareCharts ?? defaults.CompareCharts,
            CompareMasterSlide = redlineDto?.CompareMasterSlide ?? defaults.CompareMasterSlide,
            CompareComments = redlineDto?.CompareComments ?? defaults.CompareComments,
            CompareTextStyling = redlineDto?.CompareStyles ?? defaults.CompareTextStyling,
        };
    }

    /// <summary>
    /// Null input produces a fully default ExcelRedlineSettings in the same way as the PowerPoint
    /// overload. MarkupSettings is never read from the DTO.
    /// </summary>
    private static ExcelRedlineSettings ToNext(ExcelRedlineSettingsDto? redlineDto)
    {
        var defaults = new ExcelRedlineSettings();
        var excelRedlineSettings = new ExcelRedlineSettings
        {
            FormulaChangeNotesVisible =
                redlineDto?.FormulaChangeNotesVisible ?? defaults.FormulaChangeNotesVisible,
            DetectColumnEdits = redlineDto?.DetectColumnEdits ?? defaults.DetectColumnEdits,
            DetectRowEdits = redlineDto?.DetectRowEdits ?? defaults.DetectRowEdits,
            MaximumCellEditsPerSheet =
                redlineDto?.MaximumCellEditsPerSheet ?? defaults.MaximumCellEditsPerSheet,
            IsExcelMaximumChangesPerSheetEnabled = redlineDto?.IsExcelMaximumChangesPerSheetEnabled ??
                                                   defaults.IsExcelMaximumChangesPerSheetEnabled,
            ShowMatchesInGreyscale =
                redlineDto?.ShowMatchesInGreyscale ?? defaults.ShowMatchesInGreyscale,
            RedlineCompareType = MigrationUtils.ConvertEquivalent(redlineDto?.RedlineCompareType,
                defaults.RedlineCompareType),
            MarkupSettings = new ExcelRedlineMarkupSettings() // Depends on version of RedlineMarkupScheme, we should just use its defaults
        };

        return excelRedlineSettings;
    }

    /// <summary>
    /// Builds the markup scheme one style at a time. A style is taken from the default scheme when
    /// either the whole DTO or that single style is null, because the style overloads return null
    /// for null input.
    /// </summary>
    private static RedlineSettings ToNext(Serialization.V2.RedlineSettingsDtoV2? redlineDto)
    {
        // The defaults come from the static RedlineSettings.Default rather than from a new
        // instance, unlike the other sections.
        var defaultRedlineSettings = RedlineSettings.Default;

        return new RedlineSettings
        {
            TextDeletion = ToNext(redlineDto?.TextDeletion) ?? defaultRedlineSettings.TextDeletion,
            TextInsertion = ToNext(redlineDto?.TextInsertion) ?? defaultRedlineSettings.TextInsertion,
            TextMoveFrom = ToNext(redlineDto?.TextMoveFrom) ?? defaultRedlineSettings.TextMoveFrom,
            TextMoveTo = ToNext(redlineDto?.TextMoveTo) ?? defaultRedlineSettings.TextMoveTo,

            // RedlineHighlightStyle
            CellDelete = ToNext(redlineDto?.CellDelete) ?? defaultRedlineSettings.CellDelete,
            CellInsert = ToNext(redlineDto?.CellInsert) ?? defaultRedlineSettings.CellInsert,
            CellMerge = ToNext(redlineDto?.CellMerge) ?? defaultRedlineSettings.CellMerge,
            CellSplit = ToNext(redlineDto?.CellSplit) ?? defaultRedlineSettings.CellSplit,

            RevisedLine = ToNext(redlineDto?.RevisedLine) ?? defaultRedlineSettings.RevisedLine
        };
    }

    /// <summary>
    /// Returns null rather than a default for null input, so each caller decides the fallback with
    /// ??. Missing enum fields become None, and the two colour values are copied unchanged.
    /// </summary>
    internal static RedlineTextStyle? ToNext(Serialization.V2.RedlineTextStyleDtoV2? textStyle)
    {
        if (textStyle == null)
        {
            return null;
        }

        var redlineTextStyle = new RedlineTextStyle
        {
            Emphasis = MigrationUtils.ConvertEquivalent(textStyle.Emphasis, TextEmphasis.None),
            Underline = MigrationUtils.ConvertEquivalent(textStyle.Underline,
                UnderlineStyle.None),
            Strikethrough = MigrationUtils.ConvertEquivalent(textStyle.Strikethrough,
                StrikethroughStyle.None),
            HighlightColour = textStyle.HighlightColour,
            TextColor = textStyle.TextColor
        };

        return redlineTextStyle;
    }

    /// <summary>
    /// A present style with no colour gets Color.Empty, not the default scheme's colour. The
    /// default is used only when the whole style is null.
    /// </summary>
    private static RedlineHighlightStyle? ToNext(Serialization.V2.RedlineHighlightStyleDtoV2? value)
    {
        if (value == null)
        {
            return null;
        }

        return new RedlineHighlightStyle
        {
            HighlightColor = value.HighlightColor ?? System.Drawing.Color.Empty
        };
    }

    /// <summary>
    /// A present style with no Mark gets WordMarkupRevisedLineMark.None.
    /// </summary>
    private static RedlineRevisedLineStyle? ToNext(Serialization.V2.RedlineRevisedLineStyleDtoV2? value)
    {
        if (value == null)
        {
            return null;
        }

        return new RedlineRevisedLineStyle
        {
            Mark = MigrationUtils.ConvertEquivalent(value.Mark, WordMarkupRevisedLineMark.None)
        };
    }
}
