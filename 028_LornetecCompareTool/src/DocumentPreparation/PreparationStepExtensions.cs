/*
 * Translates each preparation step kind into the statistics event name under which its run is
 * tracked.
 */
using Lornetec.ExceptionHandling;

namespace Lornetec.CompareTool.DocumentPreparation;

/// <summary>
/// Maps preparation steps to the statistics event names used when tracking them in
/// <see cref="DocumentPreparationService.RunSteps"/>.
/// </summary>
internal static class PreparationStepExtensions
{
    /// <summary>
    /// Called from the tracking-context lambda that Run passes to RunSteps, inside the per-step try
    /// block, so a failure here is reported as that step's Failed update and ends the pipeline.
    /// </summary>
    public static StatisticsEventName ToStatisticsEventName(this IPreparationStep step)
    {
        switch (step.Step)
        {
            case PreparationStep.Load:
                return StatisticsEventName.ProcessDocumentLoad;
            case PreparationStep.LoadFromDms:
                return StatisticsEventName.ProcessDmsDocumentLoad;
            case PreparationStep.ReloadFileIfNeeded:
                return StatisticsEventName.ProcessReloadDocumentIfNeeded;
            case PreparationStep.MipDecrypt:
                return StatisticsEventName.ProcessMipDecrypt;
            case PreparationStep.ExtractSelection:
                return StatisticsEventName.ProcessExtractSelection;
            case PreparationStep.OfficeValidation:
                return StatisticsEventName.ProcessOfficeValidation;
            case PreparationStep.NoOpValidation:
                return StatisticsEventName.ProcessNoOpValidation;
            case PreparationStep.PdfValidationWithMetadataExtraction:
                return StatisticsEventName.ProcessPdfValidationAndMetadataExtraction;
            case PreparationStep.DocxMetadataExtraction:
                return StatisticsEventName.ProcessDocxMetadataExtraction;
            case PreparationStep.DefaultMetadataExtraction:
                return StatisticsEventName.ProcessDefaultMetadataExtraction;
            case PreparationStep.OcrIfNeeded:
                return StatisticsEventName.ProcessOcrIfNeeded;
            case PreparationStep.StripPdfStructureTags:
                return StatisticsEventName.ProcessStripPdfStructureTags;
            case PreparationStep.ConversionToPdf:
                return StatisticsEventName.ProcessConvertToPdf;
            case PreparationStep.ConversionToDocx:
                return StatisticsEventName.ProcessConvertToDocx;
            case PreparationStep.ConversionToXlsx:
                return StatisticsEventName.ProcessConvertToXlsx;
            default:
                // A step kind without a case lands here. Because the tracking argument is
                // evaluated after step.Run has already returned its task, such a step has been
                // started and is still reported as Failed with this exception, and no later step
                // runs.
                throw new ArgumentOutOfRangeException(nameof(step), step, null);
        }
    }
}
