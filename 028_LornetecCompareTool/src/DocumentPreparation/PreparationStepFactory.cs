/*
 * Turns each pipeline step kind into a runnable step object, with a new instance on every call,
 * built from the services given to the constructor. Each step gets only the services it uses, plus
 * the cache. The decrypt service and the licensed features come in as Func factories and are
 * passed on without being called, so neither is evaluated here.
 */
using Lornetec.Aspose.Cells;
using Lornetec.Aspose.Slides;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool.Activation;
using Lornetec.CompareTool.DocumentPreparation.Steps;
using Lornetec.CompareTool.InputFile;
using Lornetec.Office.Mip;
using Lornetec.ThirdParty.License;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.DocumentPreparation;

/// <summary>
/// Creates the step object for each step kind of a preparation pipeline. All steps share one
/// preparation cache.
/// </summary>
public class PreparationStepFactory(
    IRunnersService runnersService,
    PreparationCachingService cache,
    InputFileLoaderServiceWrapper fileLoaderService,
    Func<IMipDecryptService> decryptService,
    UsedTempFilesSink usedTempFiles,
    AsposePptxConverter pptxConverter,
    AsposeXlsxConverter xlsxConverter,
    ITempFileFactory tempFileFactory,
    IThirdPartyLicenseAccessControl licenseAccessControl,
    Func<LicensedFeatures> licensedFeatures)
{
    /// <summary>
    /// Load and LoadFromDms share one class, and so do the three conversion kinds. The step value
    /// is passed to those classes so that one class can tell its kinds apart.
    /// </summary>
    public IPreparationStep CreateStep(PreparationStep step)
    {
        // Any value without an arm here, including one added to PreparationStep later, throws
        // ArgumentOutOfRangeException instead of returning a step. So a new kind needs its own
        // arm.
        return step switch
        {
            PreparationStep.Load or PreparationStep.LoadFromDms => new LoadFileStep(fileLoaderService, cache, step),
            PreparationStep.ReloadFileIfNeeded => new ReloadFileIfNeededStep(fileLoaderService, cache),
            PreparationStep.MipDecrypt => new MipDecryptStep(decryptService, usedTempFiles, cache),
            PreparationStep.ExtractSelection => new ExtractSelectionStep(pptxConverter, xlsxConverter, tempFileFactory, cache),
            PreparationStep.OfficeValidation => new OfficeValidationStep(runnersService, cache),
            PreparationStep.NoOpValidation => new NoOpValidationStep(cache),
            PreparationStep.PdfValidationWithMetadataExtraction => new PdfValidationWithMetadataExtractionStep(runnersService, cache),
            PreparationStep.DocxMetadataExtraction => new DocxMetadataExtractionStep(runnersService, cache),
            PreparationStep.DefaultMetadataExtraction => new DefaultMetadataExtractionStep(cache),
            PreparationStep.OcrIfNeeded => new OcrIfNeededStep(runnersService, cache, licenseAccessControl, licensedFeatures),
            PreparationStep.StripPdfStructureTags => new StripPdfStructureTagsStep(runnersService, cache),
            PreparationStep.ConversionToPdf or PreparationStep.ConversionToDocx or PreparationStep.ConversionToXlsx
                => new ConversionStep(runnersService, step, cache),
            _ => throw new ArgumentOutOfRangeException(nameof(step), step, null)
        };
    }
}
