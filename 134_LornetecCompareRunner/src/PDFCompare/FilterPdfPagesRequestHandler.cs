/*
 * Copies chosen pages of one PDF into a new PDF at a path the caller gives. The request is
 * validated first. GenerateFilteredPdf then loads the source, appends the listed pages to an empty
 * document and saves it. The response echoes the output path.
 */
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.CompareRunner.PDFCompare {


public class FilterPdfPagesRequestHandler {
	readonly Lornetec.Monitoring.TrackMessageUtils _trackMessageUtils;
	public FilterPdfPagesRequestHandler( Lornetec.Monitoring.TrackMessageUtils trackMessageUtils ) {
		_trackMessageUtils = trackMessageUtils;
	}

	public Lornetec.CompareRunner.Messages.FilterPdfPagesResponse HandleFilterPdfPagesRequest(
			Lornetec.CompareRunner.Messages.FilterPdfPagesRequest request
	) {
		Validate( request );

		GenerateFilteredPdf(
				pdfPath: request.PdfPath,
				pages: request.Pages,
				outputPath: request.OutputPath
		);

		return new Lornetec.CompareRunner.Messages.FilterPdfPagesResponse( request ) {
			OutputPath = request.OutputPath
		};
	}


	/// <summary>
	/// Asserts a context id, a non-empty PDF path and at least one page. A null Pages makes Any
	/// throw before its assertion is reached.
	/// </summary>
	static void Validate(
			Lornetec.CompareRunner.Messages.FilterPdfPagesRequest request
	) {
		Lornetec.Utilities.NetStandard.Diagnostics.Assert.That(
			request.ContextId != null,
			"FilterPdfPagesRequest requires a ContextId."
		);

		Lornetec.Utilities.NetStandard.Diagnostics.Assert.That(
			!string.IsNullOrEmpty( request.PdfPath ),
			"FilterPdfPagesRequest requires a redline pdf."
		);

		Lornetec.Utilities.NetStandard.Diagnostics.Assert.That(
			request.Pages.Any(),
			"FilterPdfPagesRequest must specify at least one page."
		);
	}

	void GenerateFilteredPdf(
			Lornetec.Utilities.NetStandard.Files.FilePath pdfPath,
			IEnumerable<int> pages,
			Lornetec.Utilities.NetStandard.Files.FilePath outputPath
	) {
		// The start event is written before loading and the success event only after saving. A
		// failed load or save leaves a start with no success.
		_trackMessageUtils.WriteInfo( "RedlineChangesPdfGenerationStart" );
		using ( var doc = Lornetec.PDF.Qpdf.QPdfDoc.Load( pdfPath, password: null, log: null ) )
		using ( var output = Lornetec.PDF.Qpdf.QPdfDoc.CreateEmpty() ) {
			// Pages are appended in the order the sequence lists them.
			output.AppendPagesFrom( doc, pages );
			output.Save( outputPath, objectStreams: false, encryption: null );
			_trackMessageUtils.WriteInfo( "RedlineChangesPdfGenerationSuccess" );
		}
	}
}

}
