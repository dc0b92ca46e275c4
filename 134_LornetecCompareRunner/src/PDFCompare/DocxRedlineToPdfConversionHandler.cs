/*
 * Turns a Word redline document into a PDF. The PDF can be cut down to a page-count preview and
 * can have revision lines drawn on it. HandleConversion calls DoHandleConversion, which answers
 * non-Word input with an ExceptionResponse instead of throwing. For Word input it copies the file
 * into a temp file, trims that copy when a page count is set, and runs the redline PDF generator.
 * It then draws revision lines when the request has a change list and a visible mark. The input
 * copy and any trimmed copy sit in using blocks until the response is built.
 */
using Lornetec.Json;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareRunner.PDFCompare {


public class DocxRedlineToPdfConversionHandler {
	static readonly log4net.ILog s_logger = log4net.LogManager.GetLogger( typeof( DocxRedlineToPdfConversionHandler ) );
	readonly Lornetec.Docx.Redline.Pdf.DocxRedlinePdfGenerator _docxToPdfConverter;
	readonly Lornetec.Monitoring.TrackMessageUtils _trackMessageUtils;
	readonly Lornetec.Utilities.NetStandard.Files.ITempFileFactory _tempFileFactory;

	public DocxRedlineToPdfConversionHandler(
			Lornetec.Docx.Redline.Pdf.DocxRedlinePdfGenerator docxToPdfConverter,
			Lornetec.Monitoring.TrackMessageUtils trackMessageUtils,
			Lornetec.Utilities.NetStandard.Files.ITempFileFactory tempFileFactory
	) {
		_docxToPdfConverter = docxToPdfConverter;
		_trackMessageUtils = trackMessageUtils;
		_tempFileFactory = tempFileFactory;
	}

	/// <summary>
	/// The token is checked only after the whole conversion returns, so a cancelled token throws
	/// and the finished response is thrown away. A null token skips the check.
	/// </summary>
	public Lornetec.DesktopCommunicationUtils.Messages.ResponseBase HandleConversion( Lornetec.CompareRunner.Messages.DocxRedlineToPdfRequest request, System.Threading.CancellationToken? cancellationToken ) {
		var handleConversion = DoHandleConversion( request, cancellationToken );
		if (cancellationToken.HasValue)
			cancellationToken.Value.ThrowIfCancellationRequested();
		return handleConversion;
	}

	Lornetec.DesktopCommunicationUtils.Messages.ResponseBase DoHandleConversion( Lornetec.CompareRunner.Messages.DocxRedlineToPdfRequest request, System.Threading.CancellationToken? cancellationToken ) {
		// A page count above zero marks a preview. PageCount 3 gives the default name
		// "viewer-preview.pdf" and 0 gives "viewer.pdf". An explicit OutputPdfPath overrides both.
		var suffix = request.PageCount > 0 ? "-preview" : string.Empty;
		var resultFilePath = request.OutputPdfPath ?? _tempFileFactory.FromFileName( $"viewer{suffix}.pdf" ).FilePath;

		s_logger.Debug( $"Converting file to Pdf: {request.DocxRedlineFilePath}" );

		// The error names the input's extension together with FileExtension.Vml.
		if ( !request.DocxRedlineFilePath.IsWordDocument() ) {
			return new Lornetec.CompareRunner.Messages.ExceptionResponse( request ) {
				Exception = Lornetec.CompareRunner.Messages.ExceptionDto.FromException( new InvalidConversionException( request.DocxRedlineFilePath.Extension, Lornetec.Utilities.NetStandard.Files.FileExtension.Vml ) )
			};
		}

		using ( var inputFile = _tempFileFactory.AsCopyOfExistingFile( request.DocxRedlineFilePath ).AsDisposable() )
		using ( var redlinePdfFile = ProducePdfFilePath( inputFile, request ) ) {
			// The generator reads the copy or its trimmed version and writes to resultFilePath.
			// The preview page count is passed again in the options.
			_docxToPdfConverter.GenerateRedlinePdf(
				redlinePdfFile.FilePath,
				resultFilePath,
				new Lornetec.Docx.Redline.Pdf.DocxRedlinePdfOptions {
					RedlineSettings = request.RedlineSettings,
					ShowComments = request.ShowComments,
					HiddenTextOptions = request.ShowHiddenText ? Lornetec.Docx.Redline.Pdf.HiddenTextOptions.ShowStyled : Lornetec.Docx.Redline.Pdf.HiddenTextOptions.Ignore,
					PageCount = request.PageCount
				},
				cancellationToken
			);

			// When lines are drawn, the response points at the new "-revision-lines" file, not at
			// the generator's output.
			if (ShouldDrawRevisionLines( request ))
				resultFilePath = DrawRevisionLines( resultFilePath, request.ChangeListPath, request.RedlineSettings );

			_trackMessageUtils.WriteInfo("ConversionSuccess");
			return new Lornetec.CompareRunner.Messages.DocxRedlineToPdfResponse( request ) {
				PdfFilePath = resultFilePath,
				RequestedPageCount = request.PageCount,
			};
		}
	}

	/// <summary>
	/// With PageCount zero or negative, the same input copy is returned unchanged. Otherwise a
	/// preview of at most PageCount pages is written to a new temp file whose name gains "-trim",
	/// and that file is returned as disposable.
	/// </summary>
	Lornetec.Utilities.NetStandard.Files.DisposableTempFile ProducePdfFilePath( Lornetec.Utilities.NetStandard.Files.DisposableTempFile inputFile, Lornetec.CompareRunner.Messages.DocxRedlineToPdfRequest request ) {
		if (request.PageCount <= 0)
			return inputFile;

		var resultFile = _tempFileFactory.FromFileName( inputFile.FilePath.Name.WithSuffix( "-trim" ) );
		Lornetec.Docx.Processor.PreviewDocumentGenerator.GeneratePreview( inputFile.FilePath, resultFile.FilePath, request.PageCount );
		return resultFile.AsDisposable();
	}

	/// <summary>
	/// Reads the change list as JSON and draws the lines of the given revised-line setting into a
	/// second file whose name gains "-revision-lines". It returns that file's path and leaves the
	/// input PDF as it was.
	/// </summary>
	static Lornetec.Utilities.NetStandard.Files.FilePath DrawRevisionLines( Lornetec.Utilities.NetStandard.Files.FilePath pdfFilePath, Lornetec.Utilities.NetStandard.Files.FilePath changeListPath, Lornetec.Docx.Common.Settings.RedlineSettings settings ) {
		var drawer = new Lornetec.Docx.ChangeList.RevisionLinesDrawer( settings.RevisedLine );
		var resultPath = pdfFilePath.WithFileName( p => p.WithSuffix( "-revision-lines" ) );
		var changeList = System.IO.File.ReadAllText( changeListPath ).FromJson<Lornetec.Docx.ChangeList.Json.DTO.ChangeListData>();
		drawer.DrawRevisionLines( pdfFilePath, resultPath, changeList );
		return resultPath;
	}

	/// <summary>
	/// All three conditions must hold: a change list path, redline settings, and a revised-line
	/// mark other than None. A null path or null settings short-circuits to false.
	/// </summary>
	static bool ShouldDrawRevisionLines( Lornetec.CompareRunner.Messages.DocxRedlineToPdfRequest request ) {
		return request.ChangeListPath is not null &&
			   request.RedlineSettings is not null &&
			   request.RedlineSettings.RevisedLine.Mark is not Lornetec.Docx.Common.Settings.WordMarkupRevisedLineMark.None;
	}
}

}
