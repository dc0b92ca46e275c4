/*
 * Decides, for a pair of comparison inputs, whether PDF structure tags should be stripped from
 * either side. Output types outside the accepted set, or pairs routed to layout-agnostic
 * redlining, need no stripping. When only one side is a PDF, that side is stripped outright. When
 * both sides are PDFs, their file paths are resolved and a runner request decides.
 */
using Lornetec.CompareRunner;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool.ComparisonExecution;
using Lornetec.CompareTool.InputFile;
using Lornetec.Dms;
using Lornetec.Dms.InputFile;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.CompareTool.DocumentPreparation;

public class PdfStructureCompatibilityChecker
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(PdfStructureCompatibilityChecker));

    private readonly IRunnersService _runnersService;
    private readonly InputFileLoaderServiceWrapper _fileLoaderService;

    public PdfStructureCompatibilityChecker(
        IRunnersService runnersService,
        InputFileLoaderServiceWrapper fileLoaderService)
    {
        _runnersService = runnersService;
        _fileLoaderService = fileLoaderService;
    }

    /// <summary>
    /// The checks run in order: output type, layout-agnostic routing, then file extensions. Only
    /// when both inputs are PDFs does it resolve paths and call the runner.
    /// </summary>
    public async Task<PdfCompatibilityResult> CheckAsync(
        IInputFile leftInput,
        IInputFile rightInput,
        ComparisonOutput outputType,
        ContextId contextId,
        CancellationToken ct)
    {
        if (!IsPdfStructureCheckApplicable(outputType))
        {
            return PdfCompatibilityResult.NoStrippingNeeded;
        }

        if (LayoutAgnosticRedlineRouting.UsesLayoutAgnostic(
                outputType,
                leftInput.OriginalFileName.Extension,
                rightInput.OriginalFileName.Extension))
        {
            return PdfCompatibilityResult.NoStrippingNeeded;
        }

        var leftIsPdf = leftInput.OriginalFileName.Extension == FileExtension.Pdf;
        var rightIsPdf = rightInput.OriginalFileName.Extension == FileExtension.Pdf;

        if (!leftIsPdf && !rightIsPdf)
        {
            return PdfCompatibilityResult.NoStrippingNeeded;
        }

        // At least one side is a PDF here, so if the right side is not, the left side must be. For
        // example, left .pdf and right .docx gives (true, false).
        if (!rightIsPdf)
        {
            return new PdfCompatibilityResult(ShouldStripLeft: true, ShouldStripRight: false);
        }

        if (!leftIsPdf)
        {
            return new PdfCompatibilityResult(ShouldStripLeft: false, ShouldStripRight: true);
        }

        // Paths are resolved one after the other, left then right, and non-local inputs may be
        // loaded through the file loader at this step.
        var leftPath = await GetPdfPathAsync(leftInput, ct).ConfigureAwait(false);
        var rightPath = await GetPdfPathAsync(rightInput, ct).ConfigureAwait(false);

        Log.Info($"Checking PDF structure tag compatibility: left={leftPath}, right={rightPath}");

        var request = new PdfStructureCompatibilityRequest(contextId)
        {
            LeftPdfPath = leftPath,
            RightPdfPath = rightPath
        };

        var response = await _runnersService
            .RunAsync<PdfStructureCompatibilityResponse>(request, ct)
            .ConfigureAwait(false);

        Log.Info(
            $"PDF structure tags: compatible={response.AreCompatible}, " +
            $"stripLeft={response.ShouldStripLeft}, stripRight={response.ShouldStripRight}");

        // Only the runner's two strip flags go into the result; AreCompatible is just logged.
        return new PdfCompatibilityResult(response.ShouldStripLeft, response.ShouldStripRight);
    }

    private async Task<FilePath> GetPdfPathAsync(IInputFile inputFile, CancellationToken ct)
    {
        switch (inputFile.Source)
        {
            case FileSource.Local:
                // Local inputs use their resource path directly, with nothing loaded.
                return (FilePath) inputFile.ResourcePath;

            default:
                // Inputs from any other source are loaded first, and the loaded file's path is
                // returned.
                return (await _fileLoaderService.LoadAsync(inputFile, ct).ConfigureAwait(false)).FilePath;
        }
    }

    private static bool IsPdfStructureCheckApplicable(ComparisonOutput outputType)
    {
        // True only for the Lornetec, Redline and ChangedPages outputs.
        return
            outputType == ComparisonOutput.Lornetec ||
            outputType == ComparisonOutput.Lornetec ||
            outputType == ComparisonOutput.Redline ||
            outputType == ComparisonOutput.ChangedPages ||
            outputType == ComparisonOutput.ChangedPages ||
            outputType == ComparisonOutput.ChangedPages;
    }
}
