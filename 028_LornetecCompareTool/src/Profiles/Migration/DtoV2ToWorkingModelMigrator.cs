/*
 * Converts a stored version 2 redline profile DTO into the in-memory RedlineProfileSettings,
 * together with its PowerPoint, Excel and markup sub-settings. The object-typed interface entry
 * point casts its argument and hands it to the top-level ToNext. That method fills each field from
 * the DTO and calls the private ToNext overloads for the nested settings; C# picks the overload
 * from the DTO type of each argument. Wherever the DTO holds null, the value comes from a freshly
 * built default settings object or from the default value of the target enum. For the enum-like
 * fields, the V2 value and its fallback are passed to MigrationUtils.ConvertEquivalent.
 */
using Lornetec.CompareRunner;
using Lornetec.CompareTool.Profiles.Serialization.V2;

namespace Lornetec.CompareTool.Profiles.Migration;

/// <summary>
/// One migration step, registered through IDtoMigrator, whose source format is version 2.
/// </summary>
internal class DtoV2ToWorkingModelMigrator : IDtoMigrator
{
    /// <summary>
    /// Names version 2 as the stored format this step accepts.
    /// </summary>
    public int VersionFrom => 2;

    /// <summary>
    /// The caller must pass a non-null RedlineProfileDtoV2. An argument of any other type fails the
    /// cast, and a null one fails when its fields are read.
    /// </summary>
    object IDtoMigrator.ToNext(object redlineDto) => ToNext((RedlineProfileDtoV2)redlineDto);

    /// <summary>
    /// Builds the working profile field by field, so a V2 profile that left out a setting still
    /// comes out with a complete set of values.
    /// </summary>
    static RedlineProfileSettings ToNext(RedlineProfileDtoV2 dto)
    {
        // A default-constructed profile whose only job is to supply values for null DTO fields.
        // For example, if a stored V2 profile has no CompareTables value, the migrated profile
        // takes whatever a new RedlineProfileSettings starts with.
        var fallbackSettings = new RedlineProfileSettings();

        // A null Name turns into an empty string rather than staying null. Created and Updated are
        // copied over unchanged, with no fallback applied.
        RedlineProfileSettings migrated = new()
        {
            Name = dto.Name ?? string.Empty,
            Created = dto.Created,
            Updated = dto.Updated,
            CompareBulletsAndNumberings = dto.CompareBulletsAndNumberings ?? fallbackSettings.CompareBulletsAndNumberings,
            CompareTables = dto.CompareTables ?? fallbackSettings.CompareTables,
            CompareImages = dto.CompareImages ?? fallbackSettings.CompareImages,
            CompareTextBoxes = dto.CompareTextBoxes ?? fallbackSettings.CompareTextBoxes,
            CompareHeaders = dto.CompareHeaders ?? fallbackSettings.CompareHeaders,
            CompareFooters = dto.CompareFooters ?? fallbackSettings.CompareFooters,
            CompareCoverPage = dto.CompareCoverPage ?? fallbackSettings.CompareCoverPage,
            CompareHiddenText = dto.CompareHiddenText ?? fallbackSettings.CompareHiddenText,
            CompareTablesOfContents = dto.CompareTablesOfContents ?? fallbackSettings.CompareTablesOfContents,
            CompareWatermarks = dto.CompareWatermarks ?? fallbackSettings.CompareWatermarks,
            CompareMathEquations = dto.CompareMathEquations ?? fallbackSettings.CompareMathEquations,
            CompareFootnotesAndEndnotes = dto.CompareFootnotesAndEndnotes ?? fallbackSettings.CompareFootnotesAndEndnotes,
            CompareFootnoteNumbering = dto.CompareFootnoteNumbering ?? fallbackSettings.CompareFootnoteNumbering,
            StyleChangesEnabled = dto.StyleChangesEnabled ?? fallbackSettings.StyleChangesEnabled,
            PreserveAcceptedComments = dto.PreserveAcceptedComments ?? fallbackSettings.PreserveAcceptedComments,
            DefaultAuthorCustomOptionValue = dto.DefaultAuthorCustomOptionValue ?? fallbackSettings.DefaultAuthorCustomOptionValue,
            DefaultAuthorLauncherDropdownVisible = dto.DefaultAuthorLauncherDropdownVisible ?? fallbackSettings.DefaultAuthorLauncherDropdownVisible,
            MovesEnabled = dto.MovesEnabled ?? fallbackSettings.MovesEnabled,
            DetectMovesIntoLargerEdits = dto.DetectMovesIntoLargerEdits ?? fallbackSettings.DetectMovesIntoLargerEdits,
            FilenameOutputFormat = dto.FilenameOutputFormat ?? fallbackSettings.FilenameOutputFormat,
            Enforced = dto.Enforced ?? fallbackSettings.Enforced,
            FlattenDynamicContent = dto.FlattenDynamicContent ?? fallbackSettings.FlattenDynamicContent,
            IgnoreChangesToQuotationMarks = dto.IgnoreChangesToQuotationMarks ?? fallbackSettings.IgnoreChangesToQuotationMarks,
            IgnoreWhitespaceChanges = dto.IgnoreWhitespaceChanges ?? fallbackSettings.IgnoreWhitespaceChanges,
            ThreePaneShowComments = dto.ThreePaneShowComments ?? fallbackSettings.ThreePaneShowComments,
            IgnoreRunnersInChangedPagesOnly = dto.IgnoreRunnersInChangedPagesOnly ?? fallbackSettings.IgnoreRunnersInChangedPagesOnly,
            DeduplicateHeaderFooterChanges = dto.DeduplicateHeaderFooterChanges ?? fallbackSettings.DeduplicateHeaderFooterChanges,
            ShowChangesReport = dto.ShowChangesReport ?? fallbackSettings.ShowChangesReport,
            StripPdfLineNumbers = dto.StripPdfLineNumbers ?? fallbackSettings.StripPdfLineNumbers,
            ComparisonResolution =
                MigrationUtils.ConvertEquivalent<ComparisonResolutionDtoV2, ComparisonResolution>(
                    dto.ComparisonResolution,
                    fallbackSettings.ComparisonResolution),
            CaseSensitivity =
                MigrationUtils.ConvertEquivalent<CaseSensitivityDtoV2, CaseSensitivity>(
                    dto.CaseSensitivity,
                    fallbackSettings.CaseSensitivity),
            StyleChangeConfig =
                MigrationUtils.ConvertEquivalent<StyleChangeConfigDtoV2, StyleChangeConfig>(
                    dto.StyleChangeConfig,
                    fallbackSettings.StyleChangeConfig),
            CommentOption =
                MigrationUtils.ConvertEquivalent<RedlineCommentOptionDtoV2, RedlineCommentOption>(
                    dto.CommentOption,
                    fallbackSettings.CommentOption),
            DefaultAuthorOption =
                MigrationUtils.ConvertEquivalent<RedlineDefaultAuthorOptionsDtoV2, RedlineDefaultAuthorOptions>(
                    dto.DefaultAuthorOption,
                    fallbackSettings.DefaultAuthorOption),
            DefaultSummaryPagePosition =
                MigrationUtils.ConvertEquivalent<SummaryPagePositionDtoV2, SummaryPagePosition>(
                    dto.DefaultSummaryPagePosition,
                    fallbackSettings.DefaultSummaryPagePosition),
            DefaultViewMode =
                MigrationUtils.ConvertEquivalent<ViewerViewModeDtoV2, ViewerViewMode>(
                    dto.DefaultViewMode,
                    fallbackSettings.DefaultViewMode),
            DefaultTrackChangesBehaviour =
                MigrationUtils.ConvertEquivalent<RedlineTrackChangesBehaviourDtoV2, RedlineTrackChangesBehaviour>(
                    dto.DefaultTrackChangesBehaviour,
                    fallbackSettings.DefaultTrackChangesBehaviour),
            PowerPointRedlineSettings = ToNext(dto.PowerPointRedlineSettings),
            ExcelRedlineSettings = ToNext(dto.ExcelRedlineSettings),
            RedlineMarkupScheme = ToNext(dto.RedlineMarkupScheme),
        };

        return migrated;
    }

    /// <summary>
    /// A null DTO is allowed here: every field then takes its value from a default-constructed
    /// PowerPointRedlineSettings.
    /// </summary>
    static Docx.Common.Settings.PowerPointRedlineSettings ToNext(PowerPointRedlineSettingsDtoV2? redlineDto)
    {
        // Supplies the value for each PowerPoint option that is missing, or for all of them when
        // the whole DTO is null.
        var fallbackSettings = new Docx.Common.Settings.PowerPointRedlineSettings();

        // The field names match one to one, except CompareTextStyling, which is read from the V2
        // field CompareStyles.
        Docx.Common.Settings.PowerPointRedlineSettings migrated = new()
        {
            ShowMatchesInGreyscale = redlineDto?.ShowMatchesInGreyscale ?? fallbackSettings.ShowMatchesInGreyscale,
            AutoAdjustLayoutToResolveOverlappingEdits = redlineDto?.AutoAdjustLayoutToResolveOverlappingEdits ?? fallbackSettings.AutoAdjustLayoutToResolveOverlappingEdits,
            ShowShapeMoves = redlineDto?.ShowShapeMoves ?? fallbackSettings.ShowShapeMoves,
            ShapeMoveThreshold = redlineDto?.ShapeMoveThreshold ?? fallbackSettings.ShapeMoveThreshold,
            CompareSpeakerNotes = redlineDto?.CompareSpeakerNotes ?? fallbackSettings.CompareSpeakerNotes,
            CompareSlideNumbers = redlineDto?.CompareSlideNumbers ?? fallbackSettings.CompareSlideNumbers,
            CompareText = redlineDto?.CompareText ?? fallbackSettings.CompareText,
            CompareGroupedShapesAndSmartArt = redlineDto?.CompareGroupedShapesAndSmartArt ?? fallbackSettings.CompareGroupedShapesAndSmartArt,
            CompareTables = redlineDto?.CompareTables ?? fallbackSettings.CompareTables,
            CompareImages = redlineDto?.CompareImages ?? fallbackSettings.CompareImages,
            CompareCharts = redlineDto?.CompareCharts ?? fallbackSettings.CompareCharts,
            CompareMasterSlide = redlineDto?.CompareMasterSlide ?? fallbackSettings.CompareMasterSlide,
            CompareComments = redlineDto?.CompareComments ?? fallbackSettings.CompareComments,
            CompareTextStyling = redlineDto?.CompareStyles ?? fallbackSettings.CompareTextStyling,
        };

        return migrated;
    }

    /// <summary>
    /// As with the PowerPoint overload, a null DTO yields a fully defaulted ExcelRedlineSettings.
    /// </summary>
    static Docx.Common.Settings.ExcelRedlineSettings ToNext(ExcelRedlineSettingsDtoV2? redlineDto)
    {
        var fallbackSettings = new Docx.Common.Settings.ExcelRedlineSettings();

        // The numeric limit MaximumCellEditsPerSheet falls back the same way as the flags.
        // RedlineCompareType goes through ConvertEquivalent, using the default object's value as
        // its fallback.
        Docx.Common.Settings.ExcelRedlineSettings migrated = new()
        {
            FormulaChangeNotesVisible = redlineDto?.FormulaChangeNotesVisible ?? fallbackSettings.FormulaChangeNotesVisible,
            DetectColumnEdits = redlineDto?.DetectColumnEdits ?? fallbackSettings.DetectColumnEdits,
            DetectRowEdits = redlineDto?.DetectRowEdits ?? fallbackSettings.DetectRowEdits,
            MaximumCellEditsPerSheet = redlineDto?.MaximumCellEditsPerSheet ?? fallbackSettings.MaximumCellEditsPerSheet,
            IsExcelMaximumChangesPerSheetEnabled = redlineDto?.IsExcelMaximumChangesPerSheetEnabled ?? fallbackSettings.IsExcelMaximumChangesPerSheetEnabled,
            ShowMatchesInGreyscale = redlineDto?.ShowMatchesInGreyscale ?? fallbackSettings.ShowMatchesInGreyscale,

            RedlineCompareType =
                MigrationUtils.ConvertEquivalent<
                        ExcelRedlineCompareTypeDtoV2, Docx.Common.Settings.ExcelRedlineCompareType>(
                    redlineDto?.RedlineCompareType, fallbackSettings.RedlineCompareType),

            MarkupSettings = new(),
        };

        return migrated;
    }

    /// <summary>
    /// Migrates the text-markup scheme. Each style slot is converted by whichever nullable ToNext
    /// overload matches its DTO type.
    /// </summary>
    static Docx.Common.Settings.RedlineSettings ToNext(RedlineSettingsDtoV2? redlineDto)
    {
        // The shared RedlineSettings.Default provides the fallback styles here, rather than a
        // newly constructed object as the other overloads use.
        var fallbackSettings = Docx.Common.Settings.RedlineSettings.Default;

        // The ?. operator passes null into the overload when the whole scheme is missing, and the
        // overload hands null back. The ?? operator then substitutes the default style, so every
        // slot ends up non-null as long as the default slot is non-null.
        Docx.Common.Settings.RedlineSettings migrated = new()
        {
            TextDeletion = ToNext(redlineDto?.TextDeletion) ?? fallbackSettings.TextDeletion,
            TextInsertion = ToNext(redlineDto?.TextInsertion) ?? fallbackSettings.TextInsertion,
            TextMoveFrom = ToNext(redlineDto?.TextMoveFrom) ?? fallbackSettings.TextMoveFrom,
            TextMoveTo = ToNext(redlineDto?.TextMoveTo) ?? fallbackSettings.TextMoveTo,
            CellDelete = ToNext(redlineDto?.CellDelete) ?? fallbackSettings.CellDelete,
            CellInsert = ToNext(redlineDto?.CellInsert) ?? fallbackSettings.CellInsert,
            CellMerge = ToNext(redlineDto?.CellMerge) ?? fallbackSettings.CellMerge,
            CellSplit = ToNext(redlineDto?.CellSplit) ?? fallbackSettings.CellSplit,
            RevisedLine = ToNext(redlineDto?.RevisedLine) ?? fallbackSettings.RevisedLine,
        };

        return migrated;
    }

    /// <summary>
    /// Returns null for a null style so that the caller's ?? can apply the default text style. This
    /// overload is internal, so other migration code can use it as well.
    /// </summary>
    internal static Docx.Common.Settings.RedlineTextStyle? ToNext(RedlineTextStyleDtoV2? textStyle)
    {
        if (textStyle == null)
        {
            return null;
        }

        // The three enum fields fall back to the default value of their target enum type, not to a
        // value from any settings object. The two colour fields are copied as they are.
        return new()
        {
            Emphasis =
                MigrationUtils.ConvertEquivalent<TextEmphasisDtoV2, Docx.Common.Settings.TextEmphasis>(
                    textStyle.Emphasis, default),
            Underline =
                MigrationUtils.ConvertEquivalent<UnderlineStyleDtoV2, Docx.Common.Settings.UnderlineStyle>(
                    textStyle.Underline, default),
            Strikethrough =
                MigrationUtils.ConvertEquivalent<StrikethroughStyleDtoV2, Docx.Common.Settings.StrikethroughStyle>(
                    textStyle.Strikethrough, default),

            HighlightColour = textStyle.HighlightColour,
            TextColor = textStyle.TextColor,
        };
    }

    /// <summary>
    /// A null style comes back as null, which lets the RedlineSettings overload put the default
    /// cell style in its place.
    /// </summary>
    static Docx.Common.Settings.RedlineHighlightStyle? ToNext(RedlineHighlightStyleDtoV2? style)
    {
        if (style == null)
        {
            return null;
        }

        // A null colour becomes Color.Empty, because the target property does not accept null.
        return new()
        {
            HighlightColor = style.HighlightColor ?? System.Drawing.Color.Empty,
        };
    }

    /// <summary>
    /// A null revised-line style comes back as null, so the caller substitutes the default
    /// RevisedLine style.
    /// </summary>
    static Docx.Common.Settings.RedlineRevisedLineStyle? ToNext(RedlineRevisedLineStyleDtoV2? style)
    {
        if (style == null)
        {
            return null;
        }

        // The mark converts through ConvertEquivalent, with the default value of the target enum
        // as its fallback.
        return new()
        {
            Mark =
                MigrationUtils.ConvertEquivalent<
                    WordMarkupRevisedLineMarkDtoV2, Docx.Common.Settings.WordMarkupRevisedLineMark>(
                    style.Mark, default),
        };
    }
}
