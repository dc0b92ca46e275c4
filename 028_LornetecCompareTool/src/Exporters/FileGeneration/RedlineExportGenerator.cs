/*
 * Decides whether a redline-type export can be built from a FileGenerationRequest, then builds it.
 * Mostly it hands back a redline file the request already carries, or asks the runners service to
 * convert or page-filter one. GenerateAsync repeats the CanGenerate check, maps the requested
 * artifact to an export kind and sends it to the changed-pages, track-changes or standard-redline
 * path. Each path walks a fixed preference order over request.Files and throws
 * InvalidOperationException when nothing fits, which GenerateAsync wraps once more. The injected
 * services sit in readonly fields, and the class keeps no other state between calls.
 */
using System.Linq;
using System.Threading.Tasks;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool.Activation;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.Core;
using Lornetec.Docx.Common;
using Lornetec.Utilities.NetStandard.Files;
using log4net;
using System;
using System.Collections.Generic;

namespace Lornetec.CompareTool.Exporters.FileGeneration;

/// <summary>
/// Generator for redline exports - produces formatted redline documents
/// </summary>
public class RedlineExportGenerator : IFileGenerator
{
	private static readonly ILog _logger = LogManager.GetLogger(typeof(RedlineExportGenerator));

	private readonly IRunnersService _runnersService;
	private readonly ITempFileFactory _tempFileFactory;
	private readonly IDesktopSettingsProvider _settingsProvider;
	/// <summary>
	/// Held as a factory and invoked each time a PPTX or PDF conversion request is built, so the
	/// licensed features are read at export time rather than once at construction.
	/// </summary>
	private readonly Func<LicensedFeatures> _licensedFeatures;

	public RedlineExportGenerator(IRunnersService runnersService, ITempFileFactory tempFileFactory, IDesktopSettingsProvider settingsProvider, Func<LicensedFeatures> licensedFeatures)
	{
		_runnersService = runnersService;
		_tempFileFactory = tempFileFactory;
		_settingsProvider = settingsProvider;
		_licensedFeatures = licensedFeatures;
	}

	public string GeneratorName => "Redline Export Generator";

	/// <summary>
	/// A new set is built on every read, so a caller that modifies the returned set cannot change
	/// what this generator reports. Each CanGenerate call allocates one.
	/// </summary>
	public ISet<ArtifactIdentifiers> CanProduce =>
		new HashSet<ArtifactIdentifiers>
		{
			ArtifactIdentifiers.RedlineDocx,
			ArtifactIdentifiers.RedlinePdf,
			ArtifactIdentifiers.RedlinePptx,
			ArtifactIdentifiers.RedlineXlsx,
			ArtifactIdentifiers.TrackChanges,
			ArtifactIdentifiers.ChangedPages
		};

	/// <summary>
	/// Never throws: a null request, an unsupported type, missing context or any exception all
	/// yield false. Passing needs a comparison id plus at least one of the six source files, but
	/// that file is not matched to the requested type, so true does not guarantee that generation
	/// succeeds. For example, a RedlineXlsx request carrying only ChangesJson passes here and then
	/// fails in GenerateStandardRedlineAsync.
	/// </summary>
	public bool CanGenerate(FileGenerationRequest request)
	{
		try
		{
			if (request == null)
			{
				_logger.Debug("RedlineExportGenerator.CanGenerate: Request is null");
				return false;
			}

			// First check if we can produce this file type
			if (!CanProduce.Contains(request.RequestedFileType))
			{
				// Types outside the capability set are rejected before any of the request's
				// comparison or file context is examined.
				_logger.Debug($"RedlineExportGenerator.CanGenerate: Cannot produce '{request.RequestedFileType}' (not in capability set)");
				return false;
			}

			_logger.Debug($"RedlineExportGenerator.CanGenerate: Checking detailed requirements for '{request.RequestedFileType}'");

			// Check if we have the required context
			if (request.Comparison == null || request.Files == null)
			{
				_logger.Debug($"RedlineExportGenerator.CanGenerate: Comparison or Files is null");
				return false;
			}

			// The changed-pages path later reads ComparisonId.Value, which relies on this check
			// having passed.
			var hasComparisonId = request.Comparison.ComparisonId != null;
			var hasRedlinePdf = request.Files.RedlinePdf != null;
			var hasRedlineDocx = request.Files.RedlineDocx != null;
			var hasRedlinePptx = request.Files.RedlinePptx != null;
			var hasRedlineXlsx = request.Files.RedlineXlsx != null;
			var hasTrackChanges = request.Files.TrackChanges != null;
			var hasChangesJson = request.Files.ChangesJson != null;

			// For example, a request with a comparison id and only RedlinePdf set gives
			// hasComparisonData true and canGenerate true, whatever the requested type is.
			var hasComparisonData = hasRedlinePdf || hasRedlineDocx || hasRedlinePptx || hasRedlineXlsx || hasTrackChanges || hasChangesJson;
			var canGenerate = hasComparisonId && hasComparisonData;

			_logger.Debug($"RedlineExportGenerator.CanGenerate({request.RequestedFileType}): " +
				$"hasComparisonId={hasComparisonId}, hasRedlinePdf={hasRedlinePdf}, " +
				$"hasRedlineDocx={hasRedlineDocx}, hasRedlinePptx={hasRedlinePptx}, hasRedlineXlsx={hasRedlineXlsx}, " +
				$"hasTrackChanges={hasTrackChanges}, hasChangesJson={hasChangesJson}, " +
				$"hasComparisonData={hasComparisonData}, result={canGenerate}");

			return canGenerate;
		}
		catch (Exception ex)
		{
			_logger.Error($"RedlineExportGenerator.CanGenerate failed for {request?.RequestedFileType}: {ex.Message}", ex);
			return false;
		}
	}

	public async Task<FilePath> GenerateAsync(FileGenerationRequest request)
	{
		// Repeats the capability check so this method refuses on its own, whether or not the
		// caller asked CanGenerate first.
		if (!CanGenerate(request))
		{
			throw new InvalidOperationException($"Cannot generate {request.RequestedFileType} with available inputs");
		}

		_logger.Info($"Generating redline export: {request.RequestedFileType}");

		// Every failure from the dispatched paths, including their own InvalidOperationExceptions,
		// is logged and rethrown wrapped in a new InvalidOperationException. The specific reason
		// sits in InnerException and is also copied into the outer message.
		try
		{
			var exportType = MapToExportType(request.RequestedFileType);
			var result = await GenerateWithUnifiedRunnerInternalAsync(exportType, request.TargetFormat, request).ConfigureAwait(false);
			
			return result;
		}
		catch (Exception ex)
		{
			_logger.Error($"Failed to generate redline export {request.RequestedFileType}: {ex.Message}", ex);
			throw new InvalidOperationException($"Failed to generate redline export: {ex.Message}", ex);
		}
	}

	/// <summary>
	/// Any export kind other than ChangedPages and TrackChanges goes to the standard redline path.
	/// </summary>
	private Task<FilePath> GenerateWithUnifiedRunnerInternalAsync(ExportType exportType, FileExtension targetFormat, FileGenerationRequest request)
	{
		return exportType switch
		{
			ExportType.ChangedPages => GenerateChangedPagesAsync(targetFormat, request),
			ExportType.TrackChanges => GenerateTrackChangesAsync(targetFormat, request),
			ExportType.Redline => GenerateStandardRedlineAsync(targetFormat, request),
			_ => GenerateStandardRedlineAsync(targetFormat, request)
		};
	}

	/// <summary>
	/// targetFormat is not consulted here; the result is always a PDF, either the filtered copy or
	/// the full redline PDF.
	/// </summary>
	private async Task<FilePath> GenerateChangedPagesAsync(FileExtension targetFormat, FileGenerationRequest request)
	{
		if(request.Files.RedlinePdf == null) throw new InvalidOperationException("Changed pages export requires redline PDF");

		// Changed pages only work with PDF - we need to filter the redline PDF to only changed pages
		_logger.Info("Generating changed pages export from redline PDF");

		// GetChangedPageNumbers catches its own exceptions and answers null, so this await does
		// not throw.
		var changedPages = await GetChangedPageNumbers(request).ConfigureAwait(false);

		// A null or empty page list returns the request's own redline PDF path unchanged rather
		// than creating a filtered copy.
		if (changedPages == null || !changedPages.Any())
		{
			_logger.Warn("No changed pages found, returning full redline PDF");
			return request.Files.RedlinePdf;
		}

		// Any failure from here on, including a null runner response, is logged and answered with
		// the full redline PDF. After the initial guard, this method therefore returns a path
		// rather than throwing.
		try
		{
			// Apply first-page inclusion rule: if enabled and page 1 was
			// not already included, prepend it to the change list.
			changedPages = ChangedPagesFirstPage.Apply(changedPages, request.Options.IncludeChangedPagesFirstPage);

			_logger.Info($"Filtering PDF to {changedPages.Count} changed pages: [{string.Join(", ", changedPages)}]");

			// Use changed pages runner to filter PDF
			var outputPath = _tempFileFactory.FromFileName($"redline-changed-pages-export-{request.Comparison.ComparisonId.Value}.pdf").FilePath;

			var filterRequest = new FilterPdfPagesRequest(request.Comparison.ComparisonId)
			{
				PdfPath = request.Files.RedlinePdf,
				Pages = changedPages,
				OutputPath = outputPath
			};

			var filterResponse = await _runnersService.RunAsync<FilterPdfPagesResponse>(filterRequest).ConfigureAwait(false);

			// A missing response and a response without an output path are both treated as failure
			// and end in the fallback below.
			if (filterResponse?.OutputPath == null)
			{
				throw new InvalidOperationException("FilterPdfPagesRequest returned null result");
			}

			_logger.Info($"Changed pages filtering completed: {filterResponse.OutputPath}");
			return (FilePath)filterResponse.OutputPath;
		}
		catch (Exception ex)
		{
			_logger.Error($"Failed to filter changed pages: {ex.Message}", ex);
			// Fallback: return full redline PDF (better than nothing)
			_logger.Warn($"Returning full redline PDF due to filtering failure");
			return request.Files.RedlinePdf;
		}
	}

	/// <summary>
	/// Preference order: the track-changes DOCX as is for a DOCX target, then the track-changes
	/// DOCX converted for any other format. Next come the redline DOCX as is, then the redline DOCX
	/// converted, and finally the redline PDF for a PDF target only. Conversion errors are not
	/// caught here, so a failed track-changes conversion propagates instead of falling back to the
	/// redline DOCX. For example, a PDF target with both TrackChanges and RedlinePdf present
	/// converts the track-changes file rather than returning the existing PDF.
	/// </summary>
	private async Task<FilePath> GenerateTrackChangesAsync(FileExtension targetFormat, FileGenerationRequest request)
	{
		_logger.Info($"Generating track changes export in {targetFormat} format");

		// Prefer the track changes DOCX (with actual Word markup)
		if (request.Files.TrackChanges != null && targetFormat == FileExtension.Docx)
		{
			_logger.Info("Returning track changes DOCX (with markup)");
			return request.Files.TrackChanges;
		}

		// If we have track changes DOCX but need different format
		if (request.Files.TrackChanges != null && targetFormat != FileExtension.Docx)
		{
			_logger.Info($"Converting track changes DOCX to {targetFormat} for track changes export");
			
			var conversionRequest = new ConversionRequest(request.Comparison.ComparisonId)
			{
				OriginalFilePath = request.Files.TrackChanges,
				TargetExtension = targetFormat
			};

			var conversionResponse = await _runnersService.RunAsync<ConversionResponse>(conversionRequest).ConfigureAwait(false);

			if (conversionResponse?.OutputFilePath == null)
			{
				throw new InvalidOperationException($"Conversion from {request.Files.TrackChanges} to {targetFormat} returned null result");
			}

			FilePath outputPath = conversionResponse.OutputFilePath;
			_logger.Info($"Track changes conversion completed: {outputPath}");
			return outputPath;
		}

		// Fallback: Use redline DOCX without markup if track changes not available
		if (request.Files.RedlineDocx != null && targetFormat == FileExtension.Docx)
		{
			_logger.Warn("Track changes file not available, falling back to redline DOCX (no markup)");
			return request.Files.RedlineDocx;
		}

		if (request.Files.RedlineDocx != null && targetFormat != FileExtension.Docx)
		{
			_logger.Warn($"Track changes file not available, converting redline DOCX to {targetFormat}");
			
			var conversionRequest = new ConversionRequest(request.Comparison.ComparisonId)
			{
				OriginalFilePath = request.Files.RedlineDocx,
				TargetExtension = targetFormat
			};

			var conversionResponse = await _runnersService.RunAsync<ConversionResponse>(conversionRequest).ConfigureAwait(false);

			if (conversionResponse?.OutputFilePath == null)
			{
				throw new InvalidOperationException($"Conversion from {request.Files.RedlineDocx} to {targetFormat} returned null result");
			}

			FilePath outputPath = conversionResponse.OutputFilePath;
			_logger.Info($"Track changes conversion completed: {outputPath}");
			return outputPath;
		}

		// Final fallback: use redline PDF
		if (request.Files.RedlinePdf != null && targetFormat == FileExtension.Pdf)
		{
			_logger.Warn("No track changes or redline DOCX available, using redline PDF");
			return request.Files.RedlinePdf;
		}

		throw new InvalidOperationException($"Cannot generate track changes export in {targetFormat} format with available files. " +
			$"Available: TrackChanges={request.Files.TrackChanges != null}, " +
			$"RedlineDocx={request.Files.RedlineDocx != null}, " +
			$"RedlinePdf={request.Files.RedlinePdf != null}");
	}

	/// <summary>
	/// Exact-format files are returned first; then conversions are tried from DOCX, PPTX, XLSX and
	/// PDF sources in that order. A failed conversion is logged and the next source is tried, and
	/// the method throws only when all are exhausted. For example, a PDF target with RedlineDocx
	/// and RedlinePptx but no RedlinePdf converts the DOCX, and if that throws it converts the PPTX
	/// instead.
	/// </summary>
	private async Task<FilePath> GenerateStandardRedlineAsync(FileExtension targetFormat, FileGenerationRequest request)
	{
		_logger.Info($"Generating standard redline export in {targetFormat} format");

		// Priority order: use existing perfect redline conversions first, only convert as last resort

		// First priority: Use existing redline PDF if we need PDF format
		if (targetFormat == FileExtension.Pdf && request.Files.RedlinePdf != null)
		{
			_logger.Info("Returning existing redline PDF");
			return request.Files.RedlinePdf;
		}

		// First priority: Use existing redline DOCX if we need DOCX format  
		if (targetFormat == FileExtension.Docx && request.Files.RedlineDocx != null)
		{
			_logger.Info("Returning existing redline DOCX");
			return request.Files.RedlineDocx;
		}

		// First priority: Use existing redline PPTX if we need PPTX format
		if (targetFormat == FileExtension.Pptx && request.Files.RedlinePptx != null)
		{
			_logger.Info("Returning existing redline PPTX");
			return request.Files.RedlinePptx;
		}

		// First priority: Use existing redline XLSX if we need XLSX format
		if (targetFormat == FileExtension.Xlsx && request.Files.RedlineXlsx != null)
		{
			_logger.Info("Returning existing redline XLSX");
			return request.Files.RedlineXlsx;
		}

		// Second priority: Convert existing redline DOCX (perfect source) to target format
		if (request.Files.RedlineDocx != null && targetFormat != FileExtension.Docx)
		{
			_logger.Info($"Converting existing redline DOCX to {targetFormat}");
			
			try
			{
				var conversionRequest = new ConversionRequest(request.Comparison.ComparisonId)
				{
					OriginalFilePath = request.Files.RedlineDocx,
					TargetExtension = targetFormat
				};

				var conversionResponse = await _runnersService.RunAsync<ConversionResponse>(conversionRequest).ConfigureAwait(false);

				if (conversionResponse?.OutputFilePath == null)
				{
					throw new InvalidOperationException($"Conversion from {request.Files.RedlineDocx} to {targetFormat} returned null result");
				}

				FilePath outputPath = conversionResponse.OutputFilePath;
				_logger.Info($"Redline conversion completed: {outputPath}");
				return outputPath;
			}
			catch (Exception ex)
			{
				_logger.Warn($"Redline DOCX conversion failed: {ex.Message}, trying other sources");
			}
		}

		// Third priority: Convert existing redline PPTX (if available) to target format
		if (request.Files.RedlinePptx != null && targetFormat != FileExtension.Pptx)
		{
			_logger.Info($"Converting existing redline PPTX to {targetFormat}");
			
			try
			{
				// The PPTX and PDF conversions set PdfToDocxConversionEngine from the licensed
				// features and the desktop setting, whereas the DOCX and XLSX conversions leave it
				// unset.
				var conversionRequest = new ConversionRequest(request.Comparison.ComparisonId)
				{
					OriginalFilePath = request.Files.RedlinePptx,
					TargetExtension = targetFormat,
					PdfToDocxConversionEngine = _licensedFeatures().EffectivePdfToDocxConversionEngine(_settingsProvider.PdfToDocxConversionEngineDto)
				};

				var conversionResponse = await _runnersService.RunAsync<ConversionResponse>(conversionRequest).ConfigureAwait(false);

				if (conversionResponse?.OutputFilePath == null)
				{
					throw new InvalidOperationException($"Conversion from {request.Files.RedlinePptx} to {targetFormat} returned null result");
				}

				FilePath outputPath = conversionResponse.OutputFilePath;
				_logger.Info($"Redline PPTX conversion completed: {outputPath}");
				return outputPath;
			}
			catch (Exception ex)
			{
				_logger.Warn($"Redline PPTX conversion failed: {ex.Message}, trying other sources");
			}
		}

		// Fourth priority: Convert existing redline XLSX (if available) to target format
		if (request.Files.RedlineXlsx != null && targetFormat != FileExtension.Xlsx)
		{
			_logger.Info($"Converting existing redline XLSX to {targetFormat}");
			
			try
			{
				var conversionRequest = new ConversionRequest(request.Comparison.ComparisonId)
				{
					OriginalFilePath = request.Files.RedlineXlsx,
					TargetExtension = targetFormat
				};

				var conversionResponse = await _runnersService.RunAsync<ConversionResponse>(conversionRequest).ConfigureAwait(false);

				if (conversionResponse?.OutputFilePath == null)
				{
					throw new InvalidOperationException($"Conversion from {request.Files.RedlineXlsx} to {targetFormat} returned null result");
				}

				FilePath outputPath = conversionResponse.OutputFilePath;
				_logger.Info($"Redline XLSX conversion completed: {outputPath}");
				return outputPath;
			}
			catch (Exception ex)
			{
				_logger.Warn($"Redline XLSX conversion failed: {ex.Message}, trying other sources");
			}
		}

		// Last resort: Convert existing redline PDF to target format
		if (request.Files.RedlinePdf != null && targetFormat != FileExtension.Pdf)
		{
			_logger.Info($"Converting existing redline PDF to {targetFormat}");
			
			try
			{
				var conversionRequest = new ConversionRequest(request.Comparison.ComparisonId)
				{
					OriginalFilePath = request.Files.RedlinePdf,
					TargetExtension = targetFormat,
					PdfToDocxConversionEngine = _licensedFeatures().EffectivePdfToDocxConversionEngine(_settingsProvider.PdfToDocxConversionEngineDto)
				};

				var conversionResponse = await _runnersService.RunAsync<ConversionResponse>(conversionRequest).ConfigureAwait(false);

				if (conversionResponse?.OutputFilePath == null)
				{
					throw new InvalidOperationException($"Conversion from {request.Files.RedlinePdf} to {targetFormat} returned null result");
				}

				FilePath outputPath = conversionResponse.OutputFilePath;
				_logger.Info($"Redline PDF conversion completed: {outputPath}");
				return outputPath;
			}
			catch (Exception ex)
			{
				_logger.Warn($"Redline PDF conversion failed: {ex.Message}");
			}
		}

		// If we can't convert an existing redline to the target, we cannot generate this redline export
		// Redline exports require existing redline files - cannot generate from scratch
		throw new InvalidOperationException($"Cannot generate redline export in {targetFormat} format with available files. " +
			$"Available: RedlinePdf={request.Files.RedlinePdf != null}, " +
			$"RedlineDocx={request.Files.RedlineDocx != null}, " +
			$"RedlinePptx={request.Files.RedlinePptx != null}, " +
			$"RedlineXlsx={request.Files.RedlineXlsx != null}, " +
			$"TrackChanges={request.Files.TrackChanges != null}");
	}

	/// <summary>
	/// Returns the page list from the comparison context when it has entries, otherwise null. Any
	/// exception also becomes null, and the caller treats null as the signal to return the full
	/// redline PDF.
	/// </summary>
	private static async Task<IReadOnlyList<int>?> GetChangedPageNumbers(FileGenerationRequest request)
	{
		try
		{
			// First try to get changed pages from the comparison context
			if (request.Comparison.ChangedPagesList != null && request.Comparison.ChangedPagesList.Any())
			{
				_logger.Info($"Using changed pages from comparison context: [{string.Join(", ", request.Comparison.ChangedPagesList)}]");
				return request.Comparison.ChangedPagesList;
			}

			// Then try to extract from changes JSON file if available
			if (request.Files.ChangesJson != null)
			{
				_logger.Debug("Attempting to extract changed pages from changes JSON");
				
				_logger.Warn("Changed page extraction from JSON not yet implemented");
				return null;
			}

			_logger.Warn("No changed page information available - will export full redline PDF");
			return null;
		}
		catch (Exception ex)
		{
			_logger.Error($"Failed to get changed page numbers: {ex.Message}", ex);
			return null;
		}
	}

	/// <summary>
	/// The four Redline identifiers map to Redline, and so does any other value. Only the six
	/// identifiers in CanProduce get past CanGenerate to reach this.
	/// </summary>
	private static ExportType MapToExportType(ArtifactIdentifiers artifact)
	{
		return artifact switch
		{
			ArtifactIdentifiers.ChangedPages => ExportType.ChangedPages,
			ArtifactIdentifiers.TrackChanges => ExportType.TrackChanges,
			ArtifactIdentifiers.RedlineDocx or ArtifactIdentifiers.RedlinePdf or ArtifactIdentifiers.RedlinePptx or ArtifactIdentifiers.RedlineXlsx => ExportType.Redline,
			_ => ExportType.Redline
		};
	}
}
