/*
 * Scans and cleans PDFs loaded through QPdf with the password from the resolver. Nine QPdf steps
 * run in a fixed order, and a PdfPig-based redaction check runs on a decrypted re-save of the same
 * document. A wrong or missing password surfaces as QPdfPasswordException, which Scan and Clean
 * turn into PasswordInvalid or PasswordRequired. When cleaning, PdfPig findings are recorded as
 * preserved. A signed document is only scanned and then passed through byte for byte. An unsigned
 * one is cleaned by each step, has its structure tree tidied and is saved anew.
 */
using Lornetec.Sweeper.Engine.Cleaners.Pdf;
using Lornetec.Sweeper.Engine.Cleaners.Pdf.AcroForms;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Sweeper.Engine.Utils;
using Lornetec.PDF.Qpdf;
using UglyToad.PdfPig;
using log4net;

namespace Lornetec.Sweeper.Engine.Cleaners;

internal class PdfCleaner : ICleaner
{
	private static readonly ILog Log = LogManager.GetLogger(typeof(PdfCleaner));
	private readonly IReadOnlyList<IStep> pdfSteps;
	/// <summary>
	/// These steps need a PdfPig document, so they never touch the QPdf object directly.
	/// </summary>
	private readonly IReadOnlyList<IPdfPigScanStep> pdfPigScanSteps = [new ImproperRedactions()];
	private readonly IDispatchingCleaner cleaner;

	public PdfCleaner(IDispatchingCleaner cleaner)
	{
		this.cleaner = cleaner;
		// List order is the order in which both Scan and Clean apply the steps.
		this.pdfSteps =
		[
			new Info(),
			new XmpMetadata(),
			new JavaScriptActions(),
			new Bookmarks(),
			new AcroFormFieldFlattening(),
			new Annotations(),
			new EmbeddedFiles(),
			new EmbeddedImages(),
			new DigitalSignatures()
		];
	}

	public IEnumerable<IssueItem> CheckAccess(IPasswordResolver resolver, ResourceNode path, Stream source)
	{
		// Reports no issues; PDF password problems appear only when Scan or Clean load the file.
		return [];
	}

	public void Scan(Policies.Config config, ScanReportBuilder report, ResourceNode path, Stream stream)
	{
		try
		{
			ScanCore(config, report, path, stream);
		}
		catch (QPdfPasswordException)
		{
			// AccessDenied consults the resolver again: a non-null password means the one supplied
			// was rejected.
			report.Add(path, AccessDenied(config.PasswordResolver, path));
		}
	}

	private void ScanCore(Policies.Config config, ScanReportBuilder report, ResourceNode path, Stream stream)
	{
		// Load via QPdfDoc with the resolved password.
		var password = config.PasswordResolver.GetPassword(path);
		var pdfPath = report.WithPath(path);
		using var doc = QPdfDoc.Load(stream, password, path.ToPrettyString());

		foreach (var step in pdfSteps)
		{
			step.Scan(cleaner, config, doc, pdfPath);
		}
		// The PdfPig pass runs after all QPdf scan steps, so its failure cannot hide their
		// findings.
		PdfPigScan(config, doc, pdfPath, path);
	}

	private void PdfPigScan(Policies.Config config, QPdfDoc doc, FileScanBuilder reportContext, ResourceNode path)
	{
		try
		{
			using var buffer = new MemoryStream();
			// Saving with QpdfSaveEncryption.Decrypt gives PdfPig an unencrypted copy it can parse
			// without the password.
			doc.Save(buffer, false, new QpdfSaveEncryption.Decrypt());
			buffer.Position = 0;

			using var pigDoc = PdfDocument.Open(buffer, new ParsingOptions { UseLenientParsing = true, SkipMissingFonts = true });
			foreach (var step in pdfPigScanSteps)
			{
				step.Scan(config, pigDoc, reportContext);
			}
		}
		catch (Exception e) when (e is not OutOfMemoryException)
		{
			Log.Warn($"PdfPig scan failed for {path.ToPrettyString()}; skipping managed scan steps.", e);
			// Only the redaction check is marked incomplete; findings from the QPdf steps already
			// in the report stay.
			reportContext.Add(
				new Issue.IncompleteCheck([MetadataKind.ImproperRedaction])
			);
		}
	}

	private void PdfPigClean(Policies.Config config, QPdfDoc doc, FileCleaningBuilder reportContext, ResourceNode path)
	{
		try
		{
			using var buffer = new MemoryStream();
			doc.Save(buffer, false, new QpdfSaveEncryption.Decrypt());
			buffer.Position = 0;

			using var pigDoc = PdfDocument.Open(buffer, new ParsingOptions { UseLenientParsing = true, SkipMissingFonts = true });
			// A separate scan report keeps these findings out of the cleaning results. The finally
			// block adds them as preserved even when a step throws, before the outer catch adds
			// IncompleteCheck.
			var scanReport = new ScanReportBuilder();
			var scanContext = scanReport.WithPath(path);
			try
			{
				foreach (var step in pdfPigScanSteps)
				{
					step.Scan(config, pigDoc, scanContext);
				}
			}
			finally {
				reportContext.Report.AddPreserved(scanReport.BuildReport());
			}
		}
		catch (Exception e) when (e is not OutOfMemoryException)
		{
			Log.Warn($"PdfPig scan failed during clean for {path.ToPrettyString()}; skipping managed scan steps.", e);
			reportContext.Add(new Issue.IncompleteCheck([MetadataKind.ImproperRedaction]));
		}
	}

	public Stream Clean(Policies.Config config, CleaningReportBuilder report, ResourceNode path, Stream source)
	{
		// If CleanCore throws a password exception, the scope is never committed and the issue is
		// added directly to the outer report.
		var context = report.OpenScope();
		try
		{
			var result = CleanCore(config, context, path, source);
			context.Commit();
			return result;
		}
		catch (QPdfPasswordException)
		{
			report.Add(path, AccessDenied(config.PasswordResolver, path));
			// The input is returned without cleaning.
			return source.ToMemoryStream();
		}
	}

	private MemoryStream CleanCore(Policies.Config config, CleaningReportBuilder report, ResourceNode path, Stream source)
	{
		// Load via QPdfDoc with the resolved password.
		var password = config.PasswordResolver.GetPassword(path);
		var pdfPath = report.WithPath(path);
		using var doc = QPdfDoc.Load(source, password, path.ToPrettyString());

		// The redaction check runs before any step edits the document, so it sees the content as
		// loaded.
		PdfPigClean(config, doc, pdfPath, path);

		var cleanedStream = new MemoryStream();

		if (DigitalSignatures.DocumentIsSigned(doc))
		{
			// A signed document is never rewritten: scan it for reporting, then pass the
			// source through untouched (the QPdfDoc above is never saved).
			ScanSignedPdf(config, report, path, doc);
			// Assumes the source is seekable, since QPdfDoc.Load has already read it to the end or
			// part of it.
			source.Position = 0;
			source.CopyTo(cleanedStream);
		}
		else
		{
			foreach (var step in pdfSteps)
			{
				step.Clean(cleaner, config, doc, pdfPath);
			}

			// The structure tree is tidied after all steps have run and just before saving.
			CleanupStructureTreeIfPresent(doc);

			doc.Save(cleanedStream, false);
		}

		// Rewound so the caller reads the result from the start.
		cleanedStream.Position = 0;

		return cleanedStream;
	}

	private void ScanSignedPdf(Policies.Config config, CleaningReportBuilder report, ResourceNode path, QPdfDoc doc)
	{
		var scanReport = new ScanReportBuilder();
		var scanContext = scanReport.WithPath(path);
		foreach (var step in pdfSteps)
		{
			step.Scan(cleaner, config, doc, scanContext);
		}

		// A signed file keeps everything found, so its findings are reported as preserved rather
		// than removed.
		report.AddPreserved(scanReport.BuildReport());
	}

	/// <summary>
	/// Cleans up the document's structure tree, if it has one, before the document is saved.
	/// </summary>
	/// <param name="doc">QPdf's data structure for the intermediate pdf data</param>
	private static void CleanupStructureTreeIfPresent(QPdfDoc doc)
	{
		// Documents without a /StructTreeRoot dictionary in the catalog are left as they are.
		if (doc.Root.TryGetValue<QPdfDict>("/StructTreeRoot", out var structRoot))
		{
			StructureTree.CleanupStructureTree(structRoot);
		}
	}

	private static Issue AccessDenied(
		IPasswordResolver resolver,
		ResourcePath path) =>
		resolver.GetPassword(path) is not null
			? new Issue.PasswordInvalid()
			: new Issue.PasswordRequired();
}
