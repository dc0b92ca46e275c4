/*
 * Builds a comparison summary page as a docx in a temp file and returns its path. Generation runs
 * inside a culture scope set from the request, and that scope ends only after the response object
 * is built.
 */
namespace Lornetec.CompareRunner.PDFCompare {


public class GenerateRedlineSummaryDocumentRequestHandler {
	readonly Lornetec.Utilities.NetStandard.Files.ITempFileFactory _tempFileFactory;
	static readonly log4net.ILog s_logger = log4net.LogManager.GetLogger( typeof( GenerateRedlineSummaryDocumentRequestHandler ) );

	public GenerateRedlineSummaryDocumentRequestHandler( Lornetec.Utilities.NetStandard.Files.ITempFileFactory tempFileFactory ) {
		_tempFileFactory = tempFileFactory;
	}

	public Lornetec.CompareRunner.Messages.DocxComparisonSummaryPageResponse HandleGenerateRedlineSummaryDocumentRequest(
		Lornetec.CompareRunner.Messages.DocxComparisonSummaryPageRequest req
	) {
		s_logger.Info( "GenerateRedlineSummaryDocumentRequest received. Proceeding to generate docx..." );
		using ( Lornetec.Culture.il8n.CultureManager.UseForCurrentRequest( req.Culture ) ) {
			var resultFilePath = GenerateDocumentAndReturnPath(
				req.Summary,
				req.RedlineSettings
			);
			s_logger.Info( "Summary document ready. Sending 'Success' response..." );
			return new Lornetec.CompareRunner.Messages.DocxComparisonSummaryPageResponse( req ) {
				ResultFilePath = resultFilePath
			};
		}
	}

	string GenerateDocumentAndReturnPath(
			Lornetec.Docx.Processor.SummaryStatistics.DocxComparisonSummary summary,
			Lornetec.Docx.Common.Settings.RedlineSettings redlineSettings
			) {
		// The temp factory supplies the "summary.docx" path. The page object, held by a using var,
		// stays open until the method returns, after SaveAs has written it.
		var filePath = _tempFileFactory.FromFileName( "summary.docx" ).FilePath;
		using var summaryPage = Lornetec.Docx.Processor.SummaryStatistics.ComparisonSummaryStatisticsPageGenerator.BuildSummaryPage( summary, redlineSettings );
		summaryPage.SaveAs( filePath );
		s_logger.Info( $"Summary page saved to {filePath}" );

		return filePath;
	}
}

}
