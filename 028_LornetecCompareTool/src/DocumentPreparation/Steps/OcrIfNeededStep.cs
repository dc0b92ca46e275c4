/*
 * Decides whether OCR should run on a validated PDF and over which pages, then runs it through the
 * runners service. PrepareStepContext combines three things: whether OCR is licensed, the user's
 * OCR option, and the page-size flag in the previous step's metadata. Run checks that decision and
 * the third-party license before it sends an OcrRequest. The step ends in a skip, an error, or the
 * previous result with its paths replaced by the OCR output.
 */
using Lornetec.CompareRunner;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool.Activation;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.ThirdParty.License;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareTool.DocumentPreparation.Steps;

internal class OcrIfNeededStep(
    IRunnersService runnersService,
    PreparationCachingService cache,
    IThirdPartyLicenseAccessControl licenseAccessControl,
    Func<LicensedFeatures> licensedFeatures)
    : PreparationStepBase<OcrIfNeededStepContext, ValidatedFileWithMetadata>(cache)
{
    private readonly IRunnersService _runners = runnersService;

    private readonly IThirdPartyLicenseAccessControl _licenseAccessControl = licenseAccessControl;

    private readonly Func<LicensedFeatures> _licensedFeatures = licensedFeatures;

    public override PreparationStep Step => PreparationStep.OcrIfNeeded;

    protected override OcrIfNeededStepContext PrepareStepContext(
        DocumentPreparationContext context,
        ValidatedFileWithMetadata prevStepResult)
    {
        // A missing entry falls back to the default of false, so all pages are forced only when
        // the previous step set this flag.
        var ocrRequiredDueToPageSize = prevStepResult.Metadata
            .ValueOrDefault(MetadataKey.RequireOcrDueToPageSize)
            .ToBoolean(defaultValue: false);

        // Both conditions must hold: the feature is licensed, and the user chose Yes or Auto. Any
        // other option turns OCR off even when it is licensed.
        var ocrEnabled = _licensedFeatures().OcrEnabled
            && context.OcrUiOption is OcrUiOption.Yes or OcrUiOption.Auto;

        // Yes, or the page-size flag, widens the scope to every page. For example, Auto without
        // the flag gives PagesNeedingOcr, and Auto with the flag gives AllPages.
        var ocrScope = context.OcrUiOption is OcrUiOption.Yes || ocrRequiredDueToPageSize
            ? OcrScope.AllPages
            : OcrScope.PagesNeedingOcr;

        return new OcrIfNeededStepContext(
            prevStepResult.FilePath,
            prevStepResult,
            ShouldOcr: ocrEnabled,
            ocrScope);
    }

    protected override async Task<IPreparationResult> Run(
        ContextId contextId,
        OcrIfNeededStepContext context,
        CancellationToken cancellationToken)
    {
        if (!context.ShouldOcr)
            return new PreparationStepSkipped();

        var request = new OcrRequest(contextId)
        {
            OriginalFilePath = context.FilePath,
            Scope = context.Scope
        };

        // Without the license, an all-pages scope ends in an error. The narrower scope returns the
        // uncached skip result instead.
        if (!_licenseAccessControl.CanUseTungstenLicense())
        {
            return context.Scope == OcrScope.AllPages
                ? new PreparationError("OCR requires a Tungsten license.")
                : new PreparationStepSkippedUncached();
        }

        try
        {
            var response = await _runners
                .RunAsync<OcrResponse>(request, cancellationToken)
                .ConfigureAwait(false);

            // A denial reported by the runner ends in the uncached skip for either scope, not in
            // an error.
            if (response.LicenseDenied)
                return new PreparationStepSkippedUncached();

            // When the runner returns the input path unchanged, the step reports a plain skip
            // rather than a new result.
            if (response.PdfOutput == context.FilePath)
                return new PreparationStepSkipped();

            // Both paths are set to the OCR output, and the with-expression copies every other
            // field from the previous result.
            return context.PrevStepResult with { FilePath = response.PdfOutput, PreparedPdfPath = response.PdfOutput };
        }
        catch (Exception)
        {
            // Any exception, including cancellation, becomes this generic error, and the exception
            // itself is not attached.
            return new PreparationError("Error while performing OCR.");
        }
    }
}
