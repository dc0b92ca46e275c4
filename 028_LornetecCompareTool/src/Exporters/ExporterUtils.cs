using Lornetec.CompareRunner;
using Lornetec.CompareTool.Exporters.FileGeneration;
using Lornetec.CompareTool.SettingsUi;
using Lornetec.Dms;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.Exporters;

public static class ExporterUtils
{
	public static int StandardFilePathLimit => 255;

	public static IEnumerable<ExportTarget> EnsureFileNames(this IEnumerable<ExportTarget> files, int maxCharLimit)
	{
		// Materialising first lets the array overload do the iteration.
		return EnsureFileNames(files.ToArray(), maxCharLimit);
	}

	/// <summary>
	/// The iterator is lazy: names are trimmed only as the result is enumerated, and each
	/// enumeration repeats the work.
	/// </summary>
	public static IEnumerable<ExportTarget> EnsureFileNames(this ExportTarget[] files, int maxCharLimit)
	{
		foreach (var file in files)
		{
			var exportName = file.ExportName.TrimToLength(maxCharLimit);
			// The `with` expression produces a new record, so the caller's ExportTarget keeps its
			// untrimmed name.
			yield return file with { ExportName = exportName };
		}
	}

	/// <summary>
	/// Trims file names in an ExportTarget array to respect the exporter's FilePathMaxCharacterLimit.
	/// </summary>
	/// <param name="files">The export targets to trim</param>
	/// <param name="exporter">The exporter containing the FilePathMaxCharacterLimit</param>
	/// <returns>An array of ExportTargets with trimmed filenames</returns>
	public static ExportTarget[] TrimFileNamesForExporter(ExportTarget[] files, IOutputExporter exporter)
	{
		ArgumentNullException.ThrowIfNull(files);
		ArgumentNullException.ThrowIfNull(exporter);

		var maxCharLimit = exporter.FilePathMaxCharacterLimit;
		return EnsureFileNames(files, maxCharLimit).ToArray();
	}

	/// <summary>
	/// Creates a trimmed copy of a file path if needed to respect the maximum path length.
	/// </summary>
	/// <param name="sourcePath">The original file path</param>
	/// <param name="desiredName">The desired filename (already trimmed for character count)</param>
	/// <param name="maxPathLength">Maximum allowed path length</param>
	/// <param name="tempFileFactory">Factory for creating temporary files</param>
	/// <returns>The original path if it already fits, otherwise the path of a copy with the trimmed name</returns>
	public static FilePath CreateTrimmedFilePath(FilePath sourcePath, FileName desiredName, int maxPathLength, ITempFileFactory tempFileFactory)
	{
		// Check if the original path is acceptable
		if (sourcePath.Name == desiredName && $"{sourcePath}".Length < maxPathLength)
		{
			// This path is returned only when the name already matches and the full path is
			// strictly shorter than the limit. Otherwise a copy is always made, even if only the
			// name differs.
			return sourcePath;
		}

		// The copy goes into a fresh temp directory, so the name budget is whatever that directory
		// path leaves. For example, a limit of 255 with a 40-character directory leaves 215
		// characters for the name.
		var directoryPath = $"{tempFileFactory.GetNewTempDirectory()}";
		var lengthWhenSaves = maxPathLength - directoryPath.Length;

		// Create a copy with the desired filename (trimmed for path length)
		var trimmedFileName = desiredName.TrimToLength(lengthWhenSaves);
		var tempFile = tempFileFactory.AsCopyOfExistingFile(sourcePath, trimmedFileName);
		return tempFile.FilePath;
	}

	/// <summary>
	/// Creates a trimmed filename to respect the maximum path length.
	/// </summary>
	/// <param name="fileName">The original filename</param>
	/// <param name="maxPathLength">Maximum allowed path length</param>
	/// <param name="directoryPathLength">Length of the parent directory path</param>
	/// <returns>A (potentially trimmed) filename that respects the path length limit</returns>
	public static FileName TrimFileNameForPath(FileName fileName, int maxPathLength, int directoryPathLength)
	{
		var characterLimitForFileName = maxPathLength- directoryPathLength;
		return fileName.TrimToLength(characterLimitForFileName);
	}

	public static FilePath EnsureSafePathForOfficeApp(FilePath sourceFile, FileName desiredFileName = null)
	{
		var fileName = desiredFileName ?? sourceFile.Name;
		// This is true only when a caller supplies a name that differs from the source name. A
		// null desiredFileName never triggers a copy by itself.
		bool trimmingName = desiredFileName != null && sourceFile.Name != fileName;
		const int WORD_MAX_PATH = 230;
		// Paths longer than 230 characters are moved to a temp copy. The copy's name is trimmed to
		// 245 characters, independently of the 230 threshold.
		bool exceedingPathMax = ((string)sourceFile).Length > WORD_MAX_PATH;
		if (trimmingName || exceedingPathMax)
		{
			var temporaryPath = TempFileFactory.Default;
			var fitName = fileName.TrimToLength(245);
			var renamedFile = temporaryPath.AsCopyOfExistingFile(sourceFile, fitName);
			return renamedFile.FilePath;
		}

		return sourceFile;
	}

	public static (ExportTarget[] htmlFiles, ExportTarget[] otherFiles) SeparateByExtension(ExportTarget[] files, FileExtension targetExtension)
	{
		// The two filters partition the input: every file lands in exactly one array, and order is
		// preserved.
		var htmlFiles = files.Where(f => f.Source.Extension == targetExtension).ToArray();
		var otherFiles = files.Where(f => f.Source.Extension != targetExtension).ToArray();
		return (htmlFiles, otherFiles);
	}

	/// <summary>
	/// Extracts file paths and target names from export targets using ValueTuple projection.
	/// </summary>
	/// <param name="files">Array of export targets to process</param>
	/// <param name="maxPathLength">Maximum allowed path length for file names</param>
	/// <returns>Sequence of (SourcePath, TargetName) tuples with each target name trimmed to fit</returns>
	public static IEnumerable<(FilePath SourcePath, FileName TargetName)> CreateFilePathTuples(ExportTarget[] files, int maxPathLength)
	{
		// Only the export name is trimmed to maxPathLength. The source path length is not
		// considered.
		return files.Select(f => (f.Source, TargetName: f.ExportName.TrimToLength(maxPathLength)));
	}

	/// <summary>
	/// Validates that exactly one file exists and returns it.
	/// </summary>
	/// <param name="files">Array of export targets to validate</param>
	/// <param name="errorMessage">Error message to use if validation fails</param>
	/// <returns>The single export target</returns>
	/// <exception cref="InvalidOperationException">Thrown when anything other than exactly one file is provided</exception>
	public static ExportTarget EnsureSingleFile(ExportTarget[] files, string errorMessage)
	{
		// Both an empty array and more than one file throw with the caller's message.
		if (files.Length != 1)
		{
			throw new InvalidOperationException(errorMessage);
		}
		
		return files[0];
	}

	/// <summary>
	/// Gets the first file name with constraints applied.
	/// </summary>
	/// <param name="files">Array of export targets</param>
	/// <param name="maxCharLimit">Maximum character limit for filenames</param>
	/// <returns>First export target with trimmed filename</returns>
	public static ExportTarget GetFirstFileWithConstraints(ExportTarget[] files, int maxCharLimit)
	{
		// This throws InvalidOperationException when files is empty.
		return EnsureFileNames(files, maxCharLimit).First();
	}

	/// <summary>
	/// Maps export format names to file extensions for consistent filtering.
	/// </summary>
	public static FileExtension MapExportFormatToFileExtension(string exportFormat)
	{
		// Matching is exact and case-sensitive. "email-body" shares the Html extension with
		// "html", so the two cannot be told apart by extension afterwards.
		return exportFormat switch
		{
			"pdf" => FileExtension.Pdf,
			"docx" => FileExtension.Docx,
			"csv" => FileExtension.Csv,
			"html" => FileExtension.Html,
			"email-body" => FileExtension.Html,
			"json" => FileExtension.Json,
			"xlsx" => FileExtension.Xlsx,
			"pptx" => FileExtension.Pptx,
			"md" => FileExtension.Markdown,
			_ => throw new ArgumentException($"Unknown export format: {exportFormat}", nameof(exportFormat))
		};
	}

	/// <summary>
	/// Creates ExportOptions from the summary page position and the changes report contents.
	/// </summary>
	public static ExportOptions CreateExportOptions(
		NewPagePosition summaryPagePosition,
		NewPagePosition changesReportPosition,
		string changesReportContents,
		bool includeChangedPagesFirstPage = false)
	{
		// Determine if all changes should be included
		var includeAllChanges = changesReportContents == "all";

		// Determine if cover page should be included
		var includeCoverPage = summaryPagePosition == NewPagePosition.Start;

		// Determine if summary page should be included (both start and end positions include summary pages)
		var includeSummaryPage = summaryPagePosition != NewPagePosition.Skipped;

		// IncludeAllChanges is true only for the exact string "all". A summary position of End
		// includes the summary page but not the cover page.
		return new ExportOptions
		{
			IncludeAllChanges = includeAllChanges,
			IncludeCoverPage = includeCoverPage,
			IncludeSummaryPage = includeSummaryPage,
			IncludeChangedPagesFirstPage = includeChangedPagesFirstPage
		};
	}

	/// <summary>
	/// Parses export configuration from arrays into strongly-typed values.
	/// </summary>
	public static (
		NewPagePosition coverPagePosition,
		NewPagePosition summaryPagePosition,
		string changesReportContents,
		Dictionary<string, NewPagePosition> documentCoverPagePositions,
		Dictionary<string, NewPagePosition> documentSummaryPagePositions,
		Dictionary<string, string> documentContents,
		Dictionary<string, string> changedPagesFirstPages
	) ParseExportConfiguration(List<string> configItemIds, List<string> configItemValues)
	{
		// Default values
		NewPagePosition coverPagePosition = NewPagePosition.Skipped;
		// These defaults are returned unchanged when both lists are empty.
		NewPagePosition summaryPagePosition = NewPagePosition.Skipped;
		string changesReportContents = "matching-filters";
		var documentCoverPagePositions = new Dictionary<string, NewPagePosition>();
		var documentSummaryPagePositions = new Dictionary<string, NewPagePosition>();
		var documentContents = new Dictionary<string, string>();
		var changedPagesFirstPages = new Dictionary<string, string>();

		// configItemValues is read by the same index, so it must have at least as many items as
		// configItemIds or indexing throws. A repeated id overwrites the earlier value, so the
		// last occurrence wins.
		for (int i = 0; i < configItemIds.Count; i++)
		{
			// Each id is "name" or "name,optionId", for example "changes-report-contents,doc1".
			// With no comma the value applies globally, and any parts after the second are
			// ignored.
			var idParts = configItemIds[i].Split(',');
			var configName = idParts[0];
			var optionId = idParts.Length > 1 ? idParts[1] : null;

			switch (configName)
			{
				case "summary-page-position":
				case "cover-page-position":
					// Both of these ids set the same cover position, globally or per document, so
					// whichever appears later in the list takes effect.
					var position = ParseNewPagePosition(configItemValues[i]);
					if (optionId == null)
					{
						coverPagePosition = position;
					}
					else
					{
						documentCoverPagePositions[optionId] = position;
					}
					break;

				case "changes-report-position":
					var reportPosition = ParseNewPagePosition(configItemValues[i]);
					if (optionId == null)
					{
						summaryPagePosition = reportPosition;
					}
					else
					{
						documentSummaryPagePositions[optionId] = reportPosition;
					}
					break;

				case "changes-report-contents":
					if (optionId == null)
					{
						changesReportContents = configItemValues[i];
					}
					else
					{
						documentContents[optionId] = configItemValues[i];
					}
					break;

				// Only the per-document form is kept. A bare "changed-pages-first-page" id is
				// ignored.
				case "changed-pages-first-page":
					if (optionId != null)
					{
						changedPagesFirstPages[optionId] = configItemValues[i];
					}
					break;
			}
		}

		return (coverPagePosition, summaryPagePosition, changesReportContents, documentCoverPagePositions, documentSummaryPagePositions, documentContents, changedPagesFirstPages);
	}

	/// <summary>
	/// Any unrecognised value, including different casing, falls back to None instead of throwing.
	/// </summary>
	private static NewPagePosition ParseNewPagePosition(string value) => value switch
	{
		"start" => NewPagePosition.Start,
		"end" => NewPagePosition.End,
		"none" => NewPagePosition.Skipped,
		_ => NewPagePosition.Skipped
	};

	/// <summary>
	/// Centralized method to check if clipboard copy as is 'Text' mode is enabled for a specific export format.
	/// Determines clipboard copy mode based on export format and metadata configuration.
	/// </summary>
	/// <param name="optionIds">Export option IDs from CompareOutputExportRequest</param>
	/// <param name="configItemIds">Configuration item IDs from ExportOptions</param>
	/// <param name="configItemValues">Configuration item values from ExportOptions</param>
	/// <returns>True if clipboard copy mode is 'text' for the specified export type</returns>
	public static bool IsClipboardCopyAsText(List<string> optionIds, List<string> configItemIds, List<string> configItemValues)
	{
		// Currently only supporting AI-Ready Redline
		if (optionIds.Count != 1 || optionIds[0] != "AiReadyRedline")
		{
			return false;
		}
		
		// The whole id, including the option suffix, must match exactly. The first matching item
		// set to "text" wins, and later items are not checked.
		const string redactAsTextOption = "clipboard-copy-mode,AiReadyRedline";
		for (int i = 0; i < configItemIds.Count; i++)
		{
			if (configItemIds[i] == redactAsTextOption && configItemValues[i] == "text")
			{
				return true;
			}
		}
		
		return false;
	}

	public static (ExportTarget[] exportTargets, ExportTarget[] additionalTargets) ProcessExportTargetsForZip(
		ExportTarget[] exportTargets, 
		ExporterId exporterId)
	{
		// If docket direct, keep the non-HTML files in the root folder and zip the HTML files.
		if (exporterId == ExporterId.SlimDecoratedDocument) 
		{ 
			// For this exporter, non-HTML files stay in the root with names trimmed to the
			// standard limit. HTML files go to the zip with their names unchanged.
			var pdfFilesInRoot = EnsureFileNames(exportTargets
				.Where(f => f.Source.Extension != FileExtension.Html), StandardFilePathLimit)
				.ToArray();

			var zipFiles = exportTargets
				.Where(f => f.Source.Extension == FileExtension.Html)
				.ToArray();

			return (pdfFilesInRoot, zipFiles);
		}
		
		// Other exporters keep every target in the root and add nothing to a zip.
		return (exportTargets, Array.Empty<ExportTarget>());
	}

	public static ExportTarget CreateZipArchive(
		ExportTarget[] filesToZip,
		ITempFileFactory tempFileFactory,
		FilesZipper filesZipper)
	{
		// The name uses the local date as yy-MM-dd, so archives made on the same day share a name.
		// The returned target carries that same name.
		var zipFileName = FileName.Parse($"Compare result - {DateTime.Now:yy-MM-dd}.zip");
		var tempFile = tempFileFactory.FromFileName(zipFileName);
		filesZipper.ZipFiles(filesToZip, (string)tempFile.FilePath);
		return new ExportTarget(tempFile.FilePath, zipFileName);
	}
}
