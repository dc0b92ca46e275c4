using Lornetec.Docx.Common;
using Lornetec.PDF.Tuner.Steps;
using Lornetec.ThirdParty.License;
using Lornetec.Utilities.NetStandard.Files;
using log4net;
using pdftron.PDF;
using pdftron.SDF;

namespace Lornetec.PDF.Tuner;

/// <summary>
/// OCRs only the pages that need it, leaving text-native pages untouched.
/// </summary>
public sealed class SelectivePdfOcr
{
	private static readonly ILog Log = LogManager.GetLogger(typeof(SelectivePdfOcr));

	private readonly IPdfOcrProvider m_ocr;
	private readonly ITempFileFactory m_tempFiles;
	private readonly ITunerActivator m_tuner;

	public SelectivePdfOcr(IPdfOcrProvider ocr, ITempFileFactory tempFiles, ITunerActivator activator)
	{
		m_ocr = ocr;
		m_tempFiles = tempFiles;
		m_tuner = activator;
	}

	/// <summary>
	/// Runs the PDF through the OCR backend, unconditionally.
	/// </summary>
	public FilePath OcrAllPages(FilePath source, CancellationToken cancellationToken)
	{
		var output = NewOcrOutput(source.Name.WithoutExt, "all", "ocr");

		// The output is a temp file the caller is left to use and dispose of.
		m_ocr.ConvertFileToSearchablePdf(source, output.FilePath, cancellationToken);

		return output.FilePath;
	}

	/// <summary>
	/// Returns a copy of <paramref name="source"/> OCRed on the pages the
	/// detector flags, or `null` when nothing needed it or the OCR backend is
	/// unavailable.
	/// </summary>
	public FilePath OcrPagesNeedingIt(FilePath source, CancellationToken cancellationToken)
	{
		// Any failure except cancellation or a licence denial falls back to null, meaning the
		// caller keeps the original.
		try
		{
			return OcrFlaggedPages(source, cancellationToken);
		}
		catch (OperationCanceledException)
		{
			throw;
		}
		catch (Exception e) when (!e.IsLicenseDenial())
		{
			Log.Warn("Selective OCR failed; using the original document", e);
			return null;
		}
	}

	private FilePath OcrFlaggedPages(FilePath source, CancellationToken cancellationToken)
	{
		m_tuner.Activate();

		List<int> flagged;
		int pageCount;
		// The document is closed before OCR runs so the backend can read the source file.
		using (var pdf = new PDFDoc((string)source))
		{
			flagged = FindPages(pdf, cancellationToken);
			pageCount = pdf.GetPageCount();
		}

		if (flagged.Count == 0)
		{
			return null;
		}

		var baseName = source.Name.WithoutExt;

		// OCR sees only flagged pages → subset → OCR whole → splice back.
		var ocrInput = source;
		// When every page is flagged the source goes to OCR as-is; only a partial set is extracted
		// into a subset first.
		if (flagged.Count < pageCount)
		{
			var subset = NewOcrOutput(baseName, PageSuffix(flagged), "ocr-in");
			using var pdf = new PDFDoc((string)source);
			ExtractPages(pdf, flagged, subset.FilePath);
			ocrInput = subset.FilePath;
		}

		var ocrOutput = NewOcrOutput(baseName, PageSuffix(flagged), "ocr");
		try
		{
			m_ocr.ConvertFileToSearchablePdf(ocrInput, ocrOutput.FilePath, cancellationToken);
		}
		catch (OperationCanceledException)
		{
			throw;
		}
		catch (Exception e) when (!e.IsLicenseDenial())
		{
			Log.Warn($"{flagged.Count} page(s) need OCR but the backend is unavailable; using the original document", e);
			return null;
		}

		// With every page OCRed the output replaces the source outright, provided its page count
		// matches.
		if (flagged.Count == pageCount)
		{
			if (!IsUsableOcrOutput(ocrOutput.FilePath, pageCount))
			{
				return null;
			}

			Log.Info($"OCRed all {pageCount} page(s)");
			return ocrOutput.FilePath;
		}

		var result = SpliceBack(source, ocrOutput.FilePath, flagged, baseName);
		// The unspliced OCR output is deleted once its pages have been copied into the spliced
		// file.
		ocrOutput.Delete(true);
		return result;
	}

	// -- Page detection --------------------------------------------------------

	private static List<int> FindPages(PDFDoc pdf, CancellationToken cancellationToken)
	{
		var flagged = new List<int>();

		for (var page = 1; page <= pdf.GetPageCount(); page++)
		{
			cancellationToken.ThrowIfCancellationRequested();

			if (OcrOverlayDetector.HasImageHiddenText(pdf.GetPage(page)))
			{
				flagged.Add(page);
			}
		}

		return flagged;
	}

	// -- Document surgery -----------------------------------------------------

	private static bool IsUsableOcrOutput(FilePath ocrOutput, int expectedPages)
	{
		using var pdf = new PDFDoc((string)ocrOutput);
		if (pdf.GetPageCount() == expectedPages)
		{
			return true;
		}

		Log.Warn($"OCR returned {pdf.GetPageCount()} page(s) for {expectedPages} page(s); using the original");
		return false;
	}

	/// <summary>
	/// Rebuilds <paramref name="source"/> with OCRed copies of <paramref name="pages"/>,
	/// leaving every other page untouched.
	/// </summary>
	private FilePath SpliceBack(FilePath source, FilePath ocrOutput, IReadOnlyList<int> pages, string baseName)
	{
		// A page-count mismatch would misalign the splice, so the result is rejected and the
		// original is used.
		if (!IsUsableOcrOutput(ocrOutput, pages.Count))
		{
			return null;
		}

		using var pdf = new PDFDoc((string)source);
		using var ocrPdf = new PDFDoc((string)ocrOutput);

		SplicePages(pdf, ocrPdf, pages);

		var spliced = NewOcrOutput(baseName, PageSuffix(pages), "ocr-spliced");
		pdf.Save((string)spliced.FilePath, SDFDoc.SaveOptions.e_remove_unused);

		Log.Info($"OCRed {pages.Count} of {pdf.GetPageCount()} page(s): {string.Join(", ", pages)}");

		return spliced.FilePath;
	}

	private static void SplicePages(PDFDoc pdf, PDFDoc ocrPdf, IReadOnlyList<int> pages)
	{
		// The OCR output preserves page order, so the Nth OCR page belongs at
		// the Nth original position.
		for (var i = 0; i < pages.Count; i++)
		{
			var page = pages[i];
			// Inserting at the original position pushes the old page to page + 1, which is then
			// removed; page count stays the same, so later indices in pages remain valid. For
			// pages [2, 5], OCR page 1 replaces page 2 and OCR page 2 replaces page 5.
			pdf.InsertPages(page, ocrPdf, i + 1, i + 1, PDFDoc.InsertFlag.e_none);
			pdf.PageRemove(pdf.GetPageIterator(page + 1));
		}
	}

	private static void ExtractPages(PDFDoc pdf, IReadOnlyList<int> pages, FilePath destination)
	{
		using var subset = new PDFDoc();
		foreach (var page in pages)
		{
			// Appends in the order of pages, which defines the OCR page order SplicePages relies
			// on.
			subset.InsertPages(subset.GetPageCount() + 1, pdf, page, page, PDFDoc.InsertFlag.e_none);
		}

		subset.Save((string)destination, SDFDoc.SaveOptions.e_remove_unused);
	}

	/// <summary>
	/// A name fragment distinguishing which pages in the source an OCR output
	/// is based on.
	/// </summary>
	private static string PageSuffix(IReadOnlyList<int> pages)
	{
		// Example: [1, 4, 7] gives "1_4_7"; twelve flagged pages give "12pages".
		if (pages.Count > 8)
		{
			// Keep the file name short when many pages are flagged.
			return $"{pages.Count}pages";
		}

		return string.Join("_", pages);
	}

	private TempFile NewOcrOutput(string baseName, string pages, string step)
	{
		// Example: "report", "1_4_7", "ocr" gives report-p1_4_7-ocr.pdf.
		return m_tempFiles.FromFileName($"{baseName}-p{pages}-{step}.pdf");
	}
}
