namespace Lornetec.ExceptionHandling;

public enum StatisticsEventName
{
    /// <summary>
    /// None is first, so a default value of this enum names no event.
    /// </summary>
    None,
    Activation,
    NewCompareSelectorSession,
    LauncherFileSelected,
    LaunchComparisonClicked,
    ComparisonLoadedSuccessfully,
    FeatureClicked,
    ExportToPdfExecution,
    StartArgs,
    EmailExports,
    EmailLegalExports,
    OcrNeeded,
    OcrConversion,
    Conversion,
    /// <summary>
    /// The event sent whenever a setting's value really changes through the telemetry wrapper.
    /// </summary>
    SettingChanged,
    RedlineProfileSettingsChanged,
    ImanageSettingsLogin,
    SharePointSettingsLogin,
    SharePointSettingsLogout,
    SettingsOpened,
    RedlineSummaryPage,
    MergeDocuments,
    HelpArticleOpen,
    DialogShown,
    DocumentMetadata,
    SystemVerification,
    OptionChanged,
    BulkUi,
    GroupPolicyConfiguration,
    /// <summary>
    /// The Preparation members below each name one step of getting a document ready for comparison.
    /// </summary>
    DocumentPreparation,
    PreparationLoad,
    PreparationLoadFromDms,
    PreparationReloadFileIfNeeded,
    PreparationMipDecrypt,
    PreparationExtractSelection,
    PreparationOfficeValidation,
    PreparationNoOpValidation,
    PreparationPdfValidationWithMetadataExtraction,
    PreparationDocxMetadataExtraction,
    PreparationDefaultMetadataExtraction,
    PreparationOcrIfNeeded,
    PreparationStripPdfStructureTags,
    PreparationConversionToPdf,
    PreparationConversionToDocx,
    PreparationConversionToXlsx,
    /// <summary>
    /// The members from here name the comparison itself and the generation of its outputs.
    /// </summary>
    ComparisonExecution,
    DocxChangeListGeneration,
    DocxRedlineDeparturesTable,
    DocxRedlinePdfGeneration,
    DocxRedlineBaseGeneration,
    DocxRedlineFromBaseGeneration,
    DocxRedlineGeneration,
    DocxRevisionGeneration,
    DocxTextOnlyRevisionGeneration,
    DocxThreePaneViewDataGeneration,
    DocxViewerPdfGeneration,
    DocxViewerPdfPreviewGeneration,
    ExcelRedlineGeneration,
    PptxViewerPdfGeneration,
    NativeOfficeComparison,
    PdfComparison,
    PowerPointRedlineGeneration,
    RedlineSideBySideGeneration,
    LoadLocalCopy,
    AnnotateMetadata,
    Export,
    StartupStep,
    MigrationFailure
}
