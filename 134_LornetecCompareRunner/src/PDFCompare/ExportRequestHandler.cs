/*
 * Handles three PDF exports for a comparison. Side by side joins both documents with bookmarks at
 * the changes. Single document renders the changes onto the right file. Highlight marks one side.
 * Each handler reads its inputs from paths in the request, calls a generator, and writes the bytes
 * or stream it gets back to a temp file whose path goes back in the response. The side-by-side
 * export runs in a fixed order: load changes and scroll map, build export data, highlight each
 * side, merge the sides, merge the anchors, then add bookmarks.
 */
using System.Linq;
using Lornetec.Json;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareRunner.PDFCompare {


public class ExportRequestHandler {
	static readonly log4net.ILog s_logger = log4net.LogManager.GetLogger( typeof( ExportRequestHandler ) );
	readonly Lornetec.ExportComparisonAsPdf.SideBySideExportGenerator _sideBySideExportGenerator;
	readonly Lornetec.PDF.Compare.SingleDocumentExporter _singleDocumentExporter;
	readonly Lornetec.Utilities.NetStandard.Files.ITempFileFactory _tempFileFactory;

	public ExportRequestHandler(
			Lornetec.ExportComparisonAsPdf.SideBySideExportGenerator sideBySideExportGenerator,
			Lornetec.PDF.Compare.SingleDocumentExporter singleDocumentExporter,
			Lornetec.Utilities.NetStandard.Files.ITempFileFactory tempFileFactory
	) {
		_sideBySideExportGenerator = sideBySideExportGenerator;
		_singleDocumentExporter = singleDocumentExporter;
		_tempFileFactory = tempFileFactory;
	}

	/// <summary>
	/// Cancellation is checked between stages as well as passed to the generators. A null token
	/// skips those checks.
	/// </summary>
	public Lornetec.CompareRunner.Messages.ExportComparisonSideBySideResponse HandleExportRequest( Lornetec.CompareRunner.Messages.ExportComparisonSideBySideRequest ecSideBySideRequest, System.Threading.CancellationToken? cancellationToken ) {
		var changeSet = Lornetec.PDF.Compare.Highlights.ChangeSetSerializer.DeserializeChanges( ecSideBySideRequest.ChangesFilePath );

		var scrollMap = System.IO.File.ReadAllBytes( ecSideBySideRequest.ScrollmapFilePath ).FromJson<Lornetec.PDF.Compare.ScrollAlignment.ScrollMap>();

		// The export data, built with the request's colours, holds each side's highlight paths and
		// anchors plus the page alignment that the later steps read.
		var exportData = Lornetec.ExportComparisonAsPdf.SideBySideExportDataBuilder
				.From( ecSideBySideRequest.Colors )
				.BuildExportData( changeSet, scrollMap );

		if (cancellationToken.HasValue)
			cancellationToken.Value.ThrowIfCancellationRequested();

		var contextId = ecSideBySideRequest.ContextId;
		var leftHighlightedPdfBytes = Lornetec.PDF.Compare.Highlights.HighlightedPdfGenerator.GetHighlightedPdf(
			ecSideBySideRequest.OriginalLeftFilePath,
			exportData.LeftHighlightPaths,
			cancellationToken
		);

		var rightHighlightedPdfBytes = Lornetec.PDF.Compare.Highlights.HighlightedPdfGenerator.GetHighlightedPdf(
			ecSideBySideRequest.OriginalRightFilePath,
			exportData.RightHighlightPaths,
			cancellationToken
		);

		// Only the merge is timed; the highlighting above is not included.
		var stopwatch = System.Diagnostics.Stopwatch.StartNew();
		var mergedPdfPath = _sideBySideExportGenerator.GenerateFileAndReturnPath(
			ecSideBySideRequest.LeftFileName,
			ecSideBySideRequest.RightFileName,
			leftHighlightedPdfBytes,
			rightHighlightedPdfBytes,
			exportData.PageAlignment,
			ecSideBySideRequest.IncludeCoverPageOption,
			workingDir: null,
			cancellationToken
		);

		s_logger.Info( $"({contextId}) Side-by-side export: merge completed in {stopwatch.ElapsedMilliseconds} ms" );

		// Uses the same page alignment and cover-page option as the merge. ToList turns it into a
		// list so the anchor count can be logged before bookmarking.
		var anchors = Lornetec.ExportComparisonAsPdf.ChangeAnchorMerger
				.Merge( exportData.LeftAnchors, exportData.RightAnchors, exportData.PageAlignment, ecSideBySideRequest.IncludeCoverPageOption )
				.ToList();

		if (cancellationToken.HasValue)
			cancellationToken.Value.ThrowIfCancellationRequested();

		s_logger.Info( $"({contextId}) Side-by-side export: annotating {anchors.Count} bookmarks" );
		var bookmarkingStopwatch = System.Diagnostics.Stopwatch.StartNew();
		// The bookmarked PDF is a disposable stream, so it is copied into "sbs-export.pdf" before
		// the using block closes it.
		using ( var withBookmarks = Lornetec.ExportComparisonAsPdf.PdfChangeAnnotator.AddBookmarks( mergedPdfPath, anchors ) ) {
			s_logger.Info( $"({contextId}) Side-by-side export: bookmarking completed in {bookmarkingStopwatch.ElapsedMilliseconds} ms" );

			var comparisonResultFile = _tempFileFactory.FromStream( "sbs-export.pdf", withBookmarks );
			return new Lornetec.CompareRunner.Messages.ExportComparisonSideBySideResponse( ecSideBySideRequest ) {
				ResultFilePath = comparisonResultFile.FilePath
			};
		}
	}

	public Lornetec.CompareRunner.Messages.ExportComparisonSingleDocumentResponse HandleExportComparisonSingleDocumentRequest( Lornetec.CompareRunner.Messages.ExportComparisonSingleDocumentRequest singleDocumentRequest, System.Threading.CancellationToken? cancellationToken ) {
		s_logger.Info( $"About to start the single document export for [{singleDocumentRequest.OriginalRightFile}][{singleDocumentRequest.ChangesFile}]" );
		// The two-digit year-month-day pattern yields names like "single-page-export-yy-MM-dd.pdf"
		// for the current day.
		var currentDate = System.DateTime.Today.ToString( "yy-MM-dd", System.Globalization.DateTimeFormatInfo.CurrentInfo );
		var fileName = Lornetec.Utilities.NetStandard.Files.FileName.Parse( $"single-page-export-{currentDate}.pdf" );

		var changeSet = System.IO.File.ReadAllText( singleDocumentRequest.ChangesFile ).FromJson<Lornetec.PDF.Compare.Changes.ChangeSet>();

		var docBytes = System.IO.File.ReadAllBytes( singleDocumentRequest.OriginalRightFile );

		// Custom colours are null here, unlike the side-by-side export, which uses the request's
		// colours.
		var outputBytes = _singleDocumentExporter.Generate( changeSet, docBytes, customColors: null, cancellationToken: cancellationToken );

		var outputFile = _tempFileFactory.FromBytes( fileName, outputBytes ).FilePath;
		s_logger.Info( $"Single document export succeeded, returning the result" );

		return new Lornetec.CompareRunner.Messages.ExportComparisonSingleDocumentResponse( singleDocumentRequest ) {
			ResultFilePath = outputFile
		};
	}

	public Lornetec.CompareRunner.Messages.HighlightPdfResponse HandleHighlight( Lornetec.CompareRunner.Messages.HighlightPdfRequest highlightRequest, System.Threading.CancellationToken? cancellationToken ) {
		// Only the exact, case-sensitive string "Left" picks the left side. Any other value, null
		// included, picks Right, giving "highlighted-right.pdf".
		var side = highlightRequest.Side == "Left" ? Lornetec.Utilities.NetStandard.Side.Left : Lornetec.Utilities.NetStandard.Side.Right;
		var outputFileName = Lornetec.Utilities.NetStandard.Files.FileName.Parse( $"highlighted-{side.ToString().ToLowerInvariantQuiet()}.pdf" );

		var highlightedPdfBytes = Lornetec.PDF.Compare.Highlights.HighlightedPdfGenerator.GetHighlightedPdf(
				highlightRequest.ChangesFile,
				highlightRequest.OriginalPdf,
				side,
				customColors: null,
				cancellationToken
		);
		var tempFile = _tempFileFactory.FromBytes( outputFileName, highlightedPdfBytes );

		return new Lornetec.CompareRunner.Messages.HighlightPdfResponse( highlightRequest ) {
			ResultFilePath = tempFile.FilePath
		};
	}
}

}
