using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Lornetec.CompareTool.Core;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Docx.Common;
using log4net;

namespace Lornetec.CompareTool.Exporters.FileGeneration
{
    /// <summary>
    /// Handles simple file exports of original and revised inputs.
    /// </summary>
    public class InputFileExportGenerator : IFileGenerator
    {
        /// <summary>
        /// One logger is shared by all instances; CanGenerate writes several Info lines on every
        /// call, so it logs heavily when called repeatedly.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(typeof(InputFileExportGenerator));
        private readonly Lornetec.CompareRunner.PDFCompare.IRunnersService _runnersService;
        private readonly Lornetec.CompareTool.Configuration.IDesktopSettingsProvider _settingsProvider;
        private readonly Func<Lornetec.CompareTool.Activation.LicensedFeatures> _licensedFeatures;

        /// <summary>
        /// Initializes a new instance of the InputFileExportGenerator class.
        /// </summary>
        /// <param name="runnersService">The runners service for executing conversion requests.</param>
        /// <param name="licensedFeatures">Licensed feature context for PDF-to-DOCX conversion engine resolution.</param>
        public InputFileExportGenerator(
            Lornetec.CompareRunner.PDFCompare.IRunnersService runnersService,
            Lornetec.CompareTool.Configuration.IDesktopSettingsProvider settingsProvider,
            Func<Lornetec.CompareTool.Activation.LicensedFeatures> licensedFeatures)
        {
            // No argument is null-checked here, so a missing dependency only fails later, when a
            // conversion to an Office format runs.
            _runnersService = runnersService;
            _settingsProvider = settingsProvider;
            _licensedFeatures = licensedFeatures;
        }

        /// <summary>
        /// Gets the unique name identifier for this generator
        /// </summary>
        public string GeneratorName => "Input File Export Generator";

        /// <summary>
        /// Gets the set of file types this generator can produce by default
        /// </summary>
        public ISet<ArtifactIdentifiers> CanProduce => new HashSet<ArtifactIdentifiers>
        {
            ArtifactIdentifiers.Original,
            ArtifactIdentifiers.Revised,
            ArtifactIdentifiers.OriginalPdf,
            ArtifactIdentifiers.RevisedPdf
        };

        /// <summary>
        /// Determines if this generator can generate the requested file type with the available inputs
        /// </summary>
        /// <param name="request">The file generation request</param>
        /// <returns>True if this generator can handle the request, false otherwise</returns>
        public bool CanGenerate(FileGenerationRequest request)
        {
            try
            {
                if (request == null)
                {
                    _log.Info("❌ Request is null");
                    return false;
                }

                // CanProduce builds a new HashSet on every access, so each check allocates and
                // callers cannot change the capability set through it.
                if (!CanProduce.Contains(request.RequestedFileType))
                {
                    _log.Info($"❌ Cannot produce '{request.RequestedFileType}' (not in capability set)");
                    return false;
                }

                _log.Info($"✅ Can produce '{request.RequestedFileType}', checking detailed requirements...");

                if (request.Files == null)
                {
                    _log.Info("❌ Files is null");
                    return false;
                }

                // Original and OriginalPdf both read from OriginalFile, and the two Revised types
                // from RevisedFile; the Pdf suffix adds no separate input requirement.
                bool hasRequiredFile = request.RequestedFileType switch
                {
                    ArtifactIdentifiers.Original or ArtifactIdentifiers.OriginalPdf => request.Files.OriginalFile != null,
                    ArtifactIdentifiers.Revised or ArtifactIdentifiers.RevisedPdf => request.Files.RevisedFile != null,
                    _ => false
                };

                _log.Info($"File availability:");
                _log.Info($"- OriginalFile: {(request.Files.OriginalFile != null ? "✅" : "❌")}");
                _log.Info($"- RevisedFile: {(request.Files.RevisedFile != null ? "✅" : "❌")}");
                _log.Info($"Has required file: {hasRequiredFile}");

                var result = hasRequiredFile;
                _log.Info($"CanGenerate result: {result}");

                return result;
            }
            catch (Exception ex)
            {
                // CanGenerate never throws; any failure is logged and reported as false, so
                // GenerateAsync turns it into InvalidOperationException.
                _log.Error($"InputFileExportGenerator.CanGenerate failed for {request?.RequestedFileType}: {ex.Message}", ex);
                return false;
            }
        }

        /// <summary>
        /// Generates the requested file using simple file export
        /// </summary>
        /// <param name="request">The file generation request</param>
        /// <returns>Task with the generated file path</returns>
        public async Task<FilePath> GenerateAsync(FileGenerationRequest request)
        {
            // If request is null, CanGenerate returns false and the message interpolation then
            // throws NullReferenceException instead of InvalidOperationException.
            if (!CanGenerate(request))
                throw new InvalidOperationException($"Cannot generate {request.RequestedFileType} with available inputs");

            // Determine the source file and validate the request
            var sourceFile = request.RequestedFileType == ArtifactIdentifiers.Original 
                || request.RequestedFileType == ArtifactIdentifiers.OriginalPdf
                ? request.Files.OriginalFile!
                : request.Files.RevisedFile!;

            // Determine source and target extensions for format conversion
            FileExtension sourceFormat = GetFileExtension(sourceFile);
            // An unrecognised source extension maps to default, so it matches the target only when
            // TargetFormat is also default.
            FileExtension targetFormat = request.TargetFormat;

            _log.Info($"Generating {request.RequestedFileType} file export: " +
                $"source={sourceFormat}, target={targetFormat}");

            try
            {
                // Perform format conversion if needed
                if (sourceFormat == targetFormat)
                {
                    // No conversion needed, return original file
                    _log.Info($"Source format matches target format, returning original file: {sourceFile}");
                    // The input path itself is returned, not a copy, so callers receive the
                    // caller-owned original file.
                    return sourceFile;
                }

                // Perform conversion
                var convertedFile = await ConvertFormatAsync(sourceFile, sourceFormat, targetFormat, request).ConfigureAwait(false);

                // ConvertFormatAsync logs and rethrows conversion errors, and this outer catch
                // wraps them.
                return convertedFile;
            }
            catch (Exception ex)
            {
                _log.Error($"Failed to generate {request.RequestedFileType} file export: {ex.Message}", ex);
                throw new InvalidOperationException(
                    $"Failed to generate input file export: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Converts file from one format to another using CompareRunner conversion support
        /// </summary>
        private async Task<FilePath> ConvertFormatAsync(
            FilePath sourceFile,
            FileExtension sourceFormat,
            FileExtension targetFormat,
            FileGenerationRequest request)
        {
            _log.Info($"Converting {sourceFile} from {sourceFormat} to {targetFormat}");

            try
            {
                // Convert DOCX, XLSX or PPTX to PDF
                if ((sourceFormat == FileExtension.Docx ||
                     sourceFormat == FileExtension.Xlsx ||
                     sourceFormat == FileExtension.Pptx) &&
                    targetFormat == FileExtension.Pdf)
                {
                    return await ConvertToPdfAsync(sourceFile, request).ConfigureAwait(false);
                }

                // Convert PDF to Office formats
                if (sourceFormat == FileExtension.Pdf &&
                    (targetFormat == FileExtension.Docx ||
                     targetFormat == FileExtension.Pptx ||
                     targetFormat == FileExtension.Xlsx))
                {
                    return await ConvertToOfficeFormatAsync(sourceFile, targetFormat, request).ConfigureAwait(false);
                }

                // For other unsupported conversions, return the original file
                _log.Warn($"Format conversion from {sourceFormat} to {targetFormat} not implemented");
                // An unsupported pair, such as Docx to Xlsx, returns the source file unchanged, so
                // the result's extension may not match TargetFormat.
                return sourceFile;
            }
            catch (Exception ex)
            {
                _log.Error($"Format conversion failed: {ex.Message}", ex);

                // Conversion failures are passed on to the caller
                _log.Warn("Passing conversion failure to the caller");
                // Every conversion failure, including a null service result, ends here and is
                // rethrown, so GenerateAsync fails instead of returning the unconverted source.
                throw;
            }
        }

        /// <summary>
        /// Converts an Office document to PDF using CompareRunner
        /// </summary>
        private async Task<FilePath> ConvertToPdfAsync(
            FilePath sourceFile,
            FileGenerationRequest request)
        {
            // The comparison id is cast to the runner context id so the conversion is tied to this
            // comparison.
            var conversionRequest = new Lornetec.CompareRunner.Messages.ConversionRequest(
                (Lornetec.DesktopCommunicationUtils.ContextId)request.Comparison.ComparisonId)
            {
                OriginalFilePath = sourceFile,
                TargetExtension = FileExtension.Pdf
            };

            var response = await _runnersService.RunAsync<Lornetec.CompareRunner.Messages.ConversionResponse>(
                conversionRequest).ConfigureAwait(false);

            // A null response and a response without an output path are both treated as failure,
            // and the caller catches that.
            if (response?.OutputFilePath == null)
            {
                throw new InvalidOperationException(
                    $"Conversion from {sourceFile} to PDF returned null result");
            }

            return response.OutputFilePath;
        }



        /// <summary>
        /// Converts a PDF to an Office format using CompareRunner's reverse conversion
        /// </summary>
        private async Task<FilePath> ConvertToOfficeFormatAsync(
            FilePath sourceFile,
            FileExtension targetFormat,
            FileGenerationRequest request)
        {
            // The licensed-features delegate is invoked on each conversion, so the engine choice
            // reflects licensing at call time rather than at construction.
            var conversionRequest = new Lornetec.CompareRunner.Messages.ConversionRequest(
                (Lornetec.DesktopCommunicationUtils.ContextId)request.Comparison.ComparisonId)
            {
                OriginalFilePath = sourceFile,
                TargetExtension = targetFormat,
                PdfToDocxConversionEngine = _licensedFeatures()
                    .EffectivePdfToDocxConversionEngine(_settingsProvider.PdfToDocxConversionEngineDto)
            };

            var response = await _runnersService.RunAsync<Lornetec.CompareRunner.Messages.ConversionResponse>(
                conversionRequest).ConfigureAwait(false);

            if (response?.OutputFilePath == null)
            {
                throw new InvalidOperationException(
                    $"Conversion from {sourceFile} to {targetFormat} returned null result");
            }

            return response.OutputFilePath;
        }

        /// <summary>
        /// Determines the file extension from a file path
        /// </summary>
        private static FileExtension GetFileExtension(FilePath filePath)
        {
            // Lower-casing makes ".PDF" and ".pdf" both map to Pdf; legacy formats such as ".doc"
            // fall through to default.
            var extensionString = Path.GetExtension(filePath.ToString()).ToLowerInvariant();

            return extensionString switch
            {
                ".docx" => FileExtension.Docx,
                ".xlsx" => FileExtension.Xlsx,
                ".pptx" => FileExtension.Pptx,
                ".pdf" => FileExtension.Pdf,
                _ => default
            };
        }

    }
}
