/*
 * Produces a highlighted PDF for one side of a comparison by sending a highlight request through
 * an injected runner service. CanGenerate gates the work: the requested type must be one of the
 * two highlight identifiers, and the request must carry a changes JSON, a comparison id and the
 * source file for that side. GenerateAsync checks CanGenerate first, then EnsurePdfFormatAsync
 * picks the input PDF in this order: the cached PDF if it exists on disk, the source if it already
 * has a .pdf extension, otherwise a conversion run. Highlight failures are rethrown as
 * InvalidOperationException, while conversion failures fall back to the unconverted source.
 */
using log4net;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool.Core;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Lornetec.CompareTool.Exporters.FileGeneration;

/// <summary>
/// File generator that creates highlight PDF files for document comparison.
/// Uses CompareRunner to generate actual highlight PDFs with change overlays.
/// </summary>
public class HighlightPdfGenerator : IFileGenerator
{
    private static readonly ILog Logger = LogManager.GetLogger(typeof(HighlightPdfGenerator));

    /// <summary>
    /// The same runner service carries both the conversion requests and the highlight requests; the
    /// constructor stores it without a null check.
    /// </summary>
    private readonly IRunnersService _runnersService;

    /// <summary>
    /// Creates a highlight PDF generator with the specified runner service.
    /// </summary>
    /// <param name="runnersService">Service for running PDF generation tasks.</param>
    public HighlightPdfGenerator(IRunnersService runnersService)
    {
        _runnersService = runnersService;
    }

    /// <inheritdoc />
    public string GeneratorName => "Highlight PDF Generator";

    /// <inheritdoc />
    public System.Collections.Generic.ISet<ArtifactIdentifiers> CanProduce =>
        new System.Collections.Generic.HashSet<ArtifactIdentifiers>
        {
            ArtifactIdentifiers.OriginalHighlights,
            ArtifactIdentifiers.RevisedHighlights
        };

    /// <inheritdoc />
    public bool CanGenerate(FileGenerationRequest request)
    {
        // Any exception raised during the checks is logged and reported as false, so callers get a
        // plain yes or no.
        try
        {
            if (request == null)
            {
                Logger.Debug("HighlightPdfGenerator.CanGenerate: Request is null");
                return false;
            }

            // CanProduce builds a new set on every access, so a type such as Original, which is
            // not a highlight identifier, stops here with false.
            if (!CanProduce.Contains(request.RequestedFileType))
            {
                Logger.Debug($"HighlightPdfGenerator.CanGenerate: Cannot produce '{request.RequestedFileType}' (not in capability set)");
                return false;
            }

            Logger.Debug($"HighlightPdfGenerator.CanGenerate: Can produce '{request.RequestedFileType}', checking detailed requirements...");

            if (request.Files == null || request.Comparison == null)
            {
                Logger.Debug("HighlightPdfGenerator.CanGenerate: Files or Comparison is null");
                return false;
            }

            // Check if it's original highlights using the request's RequestedFileType
            bool isOriginalHighlights = request.RequestedFileType == ArtifactIdentifiers.OriginalHighlights;

            // These are reference null checks only; whether the files exist on disk is not tested
            // here.
            var hasChangesData = request.Files.ChangesJson != null;
            var hasComparisonId = request.Comparison.ComparisonId != null;

            // Check if we have the required input file for the requested side
            var hasInputFile = isOriginalHighlights
                ? request.Files.OriginalFile != null
                : request.Files.RevisedFile != null;
                
            // For example, OriginalHighlights with ChangesJson and ComparisonId set but
            // OriginalFile null gives false, even when RevisedFile is present.
            var result = hasChangesData && hasComparisonId && hasInputFile;
            Logger.Debug($"HighlightPdfGenerator.CanGenerate({request.RequestedFileType}): " +
                $"hasChangesData={hasChangesData}, hasComparisonId={hasComparisonId}, " +
                $"hasInputFile={hasInputFile}, result={result}");
                
            return result;
        }
        catch (Exception ex)
        {
            Logger.Error($"HighlightPdfGenerator.CanGenerate failed for {request?.RequestedFileType}: {ex.Message}", ex);
            return false;
        }
    }

    /// <inheritdoc />
    public async Task<FilePath> GenerateAsync(FileGenerationRequest request)
    {
        if (!CanGenerate(request))
        {
            throw new InvalidOperationException($"Cannot generate {request.RequestedFileType} with available inputs");
        }

        var isOriginalHighlights = request.RequestedFileType == ArtifactIdentifiers.OriginalHighlights;

        // OriginalHighlights maps to "Left"; the other type that passes CanGenerate,
        // RevisedHighlights, maps to "Right".
        var side = isOriginalHighlights ? "Left" : "Right";
        
        var sourcePdfFile = isOriginalHighlights
            ? request.Files.OriginalFile
            : request.Files.RevisedFile;

        // A previously converted PDF for the same side, if present, lets EnsurePdfFormatAsync skip
        // conversion.
        var cachedPdf = isOriginalHighlights ? request.Files.OriginalPdf : request.Files.RevisedPdf;
        
        // Ensure we have a PDF file for highlight generation
        var inputPdfFile = await EnsurePdfFormatAsync(
            sourcePdfFile,
            cachedPdf,
            isOriginalHighlights ? ArtifactIdentifiers.Original.ToStringValue() : ArtifactIdentifiers.Revised.ToStringValue(),
            ComparisonId.Create(),
            request).ConfigureAwait(false);

        var changesJsonFile = request.Files.ChangesJson;
        Logger.Info($"Generating highlight PDF: side={side}, input={inputPdfFile}");

        try
        {
            // The highlight run uses the comparison's own id, whereas any conversion above ran
            // under a freshly created id.
            var pdfRequest = new HighlightPdfRequest(request.Comparison.ComparisonId)
            {
                ChangesFile = changesJsonFile,
                OriginalPdf = inputPdfFile,
                Side = side
            };

            var response = await _runnersService
                .RunAsync<HighlightPdfResponse>(pdfRequest)
                .ConfigureAwait(false);

            Logger.Info($"Successfully generated highlight PDF: {response.ResultFilePath}");
            // The runner's result path is cast to FilePath and returned without checking that the
            // file exists.
            return (FilePath)response.ResultFilePath;
        }
        catch (Exception ex)
        {
            Logger.Error($"Failed to generate highlight PDF for {request.RequestedFileType}: {ex.Message}", ex);
            // The original exception is kept as the inner exception so its details survive the
            // wrap.
            throw new InvalidOperationException($"Failed to generate highlight PDF: {ex.Message}", ex);
        }
    }

    private async Task<Utilities.NetStandard.Files.FilePath> EnsurePdfFormatAsync(Utilities.NetStandard.Files.FilePath sourceFile, Utilities.NetStandard.Files.FilePath cachedPdf, string fileType, Utilities.NetStandard.ComparisonId comparisonId, FileGenerationRequest request)
    {
        // Use cached PDF if available
        if (cachedPdf != null && File.Exists(cachedPdf))
        {
            // The cached path is used only if the file is actually on disk; a stale path falls
            // through to the checks below.
            Logger.Info($"Using cached {fileType} PDF: {cachedPdf}");
            return cachedPdf;
        }

        // Check if source file is already PDF
        if (Path.GetExtension(sourceFile.ToString()).ToLowerInvariant() == ".pdf")
        {
            // The extension is compared in lower case, so "Report.PDF" is also accepted without
            // conversion.
            Logger.Debug($"Input file {sourceFile} is already PDF format");
            return sourceFile;
        }

        // Convert to PDF using the runners service
        Logger.Info($"Converting {fileType} file to PDF: {sourceFile}");

        try
        {
            var conversionRequest = new ConversionRequest(comparisonId)
            {
                OriginalFilePath = sourceFile,
                TargetExtension = FileExtension.PDF
            };

            var conversionResponse = await _runnersService
                .RunAsync<ConversionResponse>(conversionRequest)
                .ConfigureAwait(false);

            // A null response or a null output path is treated as a failure; the throw is caught
            // below and leads to the fallback.
            if (conversionResponse?.OutputFilePath == null)
            {
                throw new InvalidOperationException($"Conversion from {sourceFile} to PDF returned null result");
            }

            Logger.Info($"PDF conversion for {fileType} completed: {conversionResponse.OutputFilePath}");
            // The callback fires only after a real conversion, not for cached or already-PDF
            // inputs, and receives the Original or Revised string value as its first argument.
            request.OnFileConverted?.Invoke(fileType, sourceFile, conversionResponse.OutputFilePath);

            return conversionResponse.OutputFilePath;
        }
        catch (Exception ex)
        {
            Logger.Error($"Failed to convert {sourceFile} to PDF for highlights: {ex.Message}", ex);
            // If conversion fails, proceed with the original file and let the highlight service handle the format.
            Logger.Warn($"Falling back to letting highlight service handle format conversion");
            // The returned file may not be a PDF; GenerateAsync still passes it to the highlight
            // request as OriginalPdf.
            return sourceFile;
        }
    }
}
