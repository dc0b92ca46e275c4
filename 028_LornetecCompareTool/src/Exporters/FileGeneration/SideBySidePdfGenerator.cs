using System.IO;
using log4net;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool.Core;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.Exporters.FileGeneration;

/// <summary>
/// Generates side-by-side PDF outputs using the PDF comparison pipeline.
/// This generator handles PDF output format only.
/// </summary>
public class SideBySidePdfGenerator : IFileGenerator
{
    private static readonly ILog mLog = LogManager.GetLogger(typeof(SideBySidePdfGenerator));
    private readonly IRunnersService mRunnersService;

    public SideBySidePdfGenerator(IRunnersService runnersService)
    {
        mRunnersService = runnersService;
    }

    public string GeneratorName => "Side-by-Side PDF Generator";

    /// <summary>
    /// A new set is built on each access; CanGenerate reads it once per call.
    /// </summary>
    public ISet<ArtifactIdentifiers> CanProduce => new HashSet<ArtifactIdentifiers>
    {
        ArtifactIdentifiers.SideBySide
    };

    /// <summary>
    /// Determines if this generator can produce the requested side-by-side PDF output
    /// based on available input files, comparison analysis, and output parameters.
    /// 
    /// This generator requires:
    /// - RequestedFileType must be SideBySide
    /// - Original + revised files
    /// - Changes JSON + scrollmap
    /// - Comparison id and original/revised file names
    /// 
    /// Returns true if all required inputs are available for PDF generation.
    /// </summary>
    public bool CanGenerate(FileGenerationRequest request)
    {
        try
        {
            // Check if this is the right output type first
            if (request == null)
            {
                mLog.Info("❌ Request is null");
                return false;
            }
                
            // The type check runs before any Files or Comparison access, so requests for other
            // artifact types are rejected without touching their data.
            if (!CanProduce.Contains(request.RequestedFileType))
            {
                mLog.Info($"❌ Cannot produce '{request.RequestedFileType}' (not in capability set)");
                return false;
            }
                
            mLog.Info($"✅ Can produce '{request.RequestedFileType}', checking detailed requirements...");

            // Check detailed requirements for side-by-side PDF generation
            if (request.Files == null || request.Comparison == null)
            {
                mLog.Info($"❌ Missing required data: Files={(request.Files != null ? "OK" : "NULL")}, Comparison={(request.Comparison != null ? "OK" : "NULL")}");
                return false;
            }

            // We need original + revised files
            // and the changes + scrollmap
            bool hasInputFiles = request.Files.OriginalFile != null && 
                               request.Files.RevisedFile != null;
                               
            bool hasComparisonFiles = request.Files.ChangesJson != null && 
                                    request.Files.Scrollmap != null;
                                    
            // Must have basic metadata for PDF generation
            bool hasMetadata = request.Comparison.ComparisonId != null && 
                             request.Comparison.OriginalFileName != null && 
                             request.Comparison.RevisedFileName != null;

            // Log each check individually
            mLog.Info($"File availability check:");
            mLog.Info($"- OriginalFile: {(request.Files.OriginalFile != null ? "✅" : "❌")}");
            mLog.Info($"- RevisedFile: {(request.Files.RevisedFile != null ? "✅" : "❌")}");
            mLog.Info($"- ChangesJson: {(request.Files.ChangesJson != null ? "✅" : "❌")}");
            mLog.Info($"- Scrollmap: {(request.Files.Scrollmap != null ? "✅" : "❌")}");
            mLog.Info($"- ComparisonId: {(request.Comparison.ComparisonId != null ? "✅" : "❌")}");
            mLog.Info($"- OriginalFileName: {(request.Comparison.OriginalFileName != null ? "✅" : "❌")}");
            mLog.Info($"- RevisedFileName: {(request.Comparison.RevisedFileName != null ? "✅" : "❌")}");
            
            // Display names are not required; GenerateAsync falls back to OriginalFileName and
            // RevisedFileName, which is why those two are part of the metadata check.
            bool result = hasInputFiles && hasComparisonFiles;
            result = result && hasMetadata;
            
            mLog.Info($"Final result: hasInputFiles={hasInputFiles}, hasComparisonFiles={hasComparisonFiles}, hasMetadata={hasMetadata}");

            mLog.Info($"CanGenerate result: {result}");
            return result;
        }
        catch (Exception ex)
        {
            // request may be null here only if an exception happened after the null check, so the
            // null-conditional keeps the log call itself from throwing.
            mLog.Error($"SideBySidePdfGenerator.CanGenerate failed for {request?.RequestedFileType}: {ex.Message}", ex);
            return false;
        }
    }

    /// <summary>
    /// Generates a side-by-side PDF by calling the existing PDF export pipeline,
    /// reusing cached PDFs of the source files where available.
    /// </summary>
    public async Task<FilePath?> GenerateAsync(FileGenerationRequest request)
    {
        if (!CanGenerate(request))
        {
            // CanGenerate already logs which input is missing and never throws, so a null request
            // reaches this line with request null and the interpolation itself throws
            // NullReferenceException instead of InvalidOperationException.
            throw new InvalidOperationException($"Cannot generate {request.RequestedFileType} with available inputs");
        }

        // The null-forgiving operators from here on rely on CanGenerate having returned true:
        // Files, Comparison, both source files, ComparisonId and both file names are non-null.
        mLog.Info($"Generating side-by-side PDF for comparison {request.Comparison!.ComparisonId}");

        try
        {
            // Convert theme to PDF colors
            var pdfColors = GetPdfColorsForTheme(request.Comparison.Theme);
            
            // Create a content ID for the conversions
            var contentId = ComparisonId.Create();
            
            // Pre-convert source files to PDF if needed for side-by-side comparison
            var originalPdfPath = await EnsurePdfFileAsync(
                request.Files!.OriginalFile!, 
                request.Files.OriginalPdf, // Try to use existing PDF first
                "original", 
                contentId,
                request);
                
            // The revised conversion reuses the same contentId as the original, so both
            // conversions of one generation run are tied to a single ComparisonId that is distinct
            // from request.Comparison.ComparisonId.
            var revisedPdfPath = await EnsurePdfFileAsync(
                request.Files.RevisedFile!, 
                request.Files.RevisedPdf, // Try to use existing PDF first  
                "revised", 
                contentId,
                request);
            
            // Create the PDF export request
            var pdfRequest = new ExportComparisonSideBySideRequest(request.Comparison.ComparisonId!)
            {
                // Side-by-side PDF inputs
                OriginalLeftFilePath = originalPdfPath, // Ensured PDF - ready for side-by-side comparison
                OriginalRightFilePath = revisedPdfPath, // Ensured PDF - ready for side-by-side comparison
                
                // File display names for cover page  
                LeftFileName = request.Comparison.OriginalDisplayName ?? request.Comparison.OriginalFileName!,
                RightFileName = request.Comparison.RevisedDisplayName ?? request.Comparison.RevisedFileName!,
                
                // Pre-analyzed comparison files
                ChangesFilePath = request.Files.ChangesJson,
                ScrollmapFilePath = request.Files.Scrollmap,
                
                // Export options
                IncludeCoverPageOption = request.Options.IncludeCoverPage,
                
                // Custom PDF theme colors
                Colors = pdfColors
            };

            mLog.Debug($"Creating side-by-side PDF: " +
                      $"Left={originalPdfPath}, Right={revisedPdfPath}, " +
                      $"Changes={request.Files.ChangesJson}, Scrollmap={request.Files.Scrollmap}");

            // Execute the PDF export through the existing pipeline
            var pdfResponse = await mRunnersService.RunAsync<ExportComparisonSideBySideResponse>(pdfRequest).ConfigureAwait(false);

            mLog.Info($"Successfully generated side-by-side PDF: {pdfResponse.ResultFilePath}");

            return pdfResponse.ResultFilePath;
        }
        catch (Exception ex)
        {
            mLog.Error($"Failed to generate side-by-side PDF: {ex.Message}", ex);
            // Every failure, including conversion errors and a rejected export, surfaces to the
            // caller as InvalidOperationException with the original exception kept as
            // InnerException.
            throw new InvalidOperationException($"Failed to generate side-by-side PDF: {ex.Message}", ex);
        }
    }

    /// <summary>
    /// Ensures we have a PDF file for side-by-side comparison. If we can't reuse existing,
    /// converts the source file to PDF and calls OnFileConverted callback.
    /// </summary>
    private async Task<FilePath> EnsurePdfFileAsync(
        FilePath sourceFile, 
        FilePath? cachedPdf, 
        string fileType, 
        ComparisonId comparisonId,
        FileGenerationRequest request)
    {
        // Check if we have a usable cached PDF
        if (cachedPdf != null && File.Exists(cachedPdf))
        {
            // A cached PDF is used only if the path is set and the file exists on disk at this
            // moment; a stale path silently falls through to a fresh conversion, and in that case
            // OnFileConverted is not invoked.
            mLog.Info($"Using cached {fileType} PDF: {cachedPdf}");
            return cachedPdf;
        }
        
        // Need to convert source file to PDF
        mLog.Info($"Converting {fileType} file to PDF: {sourceFile}");
        
        // The conversion is keyed by the comparisonId argument (the per-run content id), not by
        // the comparison being exported.
        var conversionRequest = new ConversionRequest(comparisonId)
        {
            OriginalFilePath = sourceFile,
            TargetExtension = FileExtension.Pdf // Always PDF for side-by-side
        };
        
        var conversionResponse = await mRunnersService.RunAsync<ConversionResponse>(conversionRequest).ConfigureAwait(false);
        
        // A null response and a response without an output path are treated the same: the run
        // stops here and GenerateAsync wraps this in its own InvalidOperationException, so the
        // second file is never converted if the first fails.
        if (conversionResponse?.OutputFilePath == null)
        {
            throw new InvalidOperationException($"Conversion from {sourceFile} to PDF returned null result");
        }
        
        mLog.Info($"PDF conversion for {fileType} completed: {conversionResponse.OutputFilePath}");
        
        // Call OnFileConverted callback if provided
        request.OnFileConverted?.Invoke(fileType, sourceFile, conversionResponse.OutputFilePath);
        
        return conversionResponse.OutputFilePath;
    }
    
    /// <summary>
    /// Converts the theme name to the corresponding PDF colors format.
    /// </summary>
    private static Lornetec.PDF.Common.Exports.Colors? GetPdfColorsForTheme(string theme)
    {
        // Theme matching is exact and case-sensitive: "blue" or a null theme falls to the default
        // arm and yields null, leaving the export pipeline's own colours in place.
        return theme switch
        {
            "Blue" => GetBluePdfTheme(),
            "Green" => GetGreenPdfTheme(),
            _ => null // Other themes use defaults
        };
    }
    
    /// <summary>
    /// Blue theme colors for PDF comparison.
    /// </summary>
    private static Lornetec.PDF.Common.Exports.Colors GetBluePdfTheme()
    {
        // Insert and ReplaceInsert share one colour, as do Delete and ReplaceDelete, so replaced
        // text looks like a plain insert or delete; MoveFrom and MoveTo also share a colour.
        return new Lornetec.PDF.Common.Exports.Colors
        {
            Insert = "#8CC4EA",  // Blue accent
            Delete = "#EC5163",     // Red delete
            ReplaceInsert = "#8CC4EA",
            ReplaceDelete = "#EC5163", 
            MoveFrom = "#5BC1A5",
            MoveTo = "#5BC1A5"
        };
    }
    
    /// <summary>
    /// Green theme colors for PDF comparison.
    /// </summary>
    private static Lornetec.PDF.Common.Exports.Colors GetGreenPdfTheme()
    {
        // Only the insert and move colours differ from the Blue theme; the delete colours are
        // identical in both themes.
        return new Lornetec.PDF.Common.Exports.Colors
        {
            Insert = "#97D5CA",  // Green accent
            Delete = "#EC5163",     // Red delete
            ReplaceInsert = "#97D5CA",
            ReplaceDelete = "#EC5163",
            MoveFrom = "#4F9CD4",
            MoveTo = "#4F9CD4"
        };
    }

}
