/*
 * Scans and cleans OOXML packages of a document type chosen by the subclass, which supplies Open
 * and the step runners. Each entry point first sends the input through OoxmlEncryption, which
 * either passes an unencrypted package through or decrypts it with the resolved password; only
 * then is the package opened and the steps run. Scan puts the caller's stream back where it found
 * it, while Clean works on in-memory copies. Clean returns the re-encrypted cleaned package on
 * success and the untouched original bytes on any failure. Failures become report issues rather
 * than exceptions, except OutOfMemoryException.
 */
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Sweeper.Engine.Utils;
using DocumentFormat.OpenXml.Packaging;

namespace Lornetec.Sweeper.Engine.Cleaners;

internal abstract class OpenXmlCleaner<TDocument>(IDispatchingCleaner cleaner) : ICleaner
	where TDocument : OpenXmlPackage
{
	protected readonly IDispatchingCleaner _cleaner = cleaner;
	/// <summary>
	/// A single instance serves every call on this cleaner; it carries no per-document state.
	/// </summary>
	private readonly OoxmlEncryption encryption = new();

	protected abstract TDocument Open(Stream stream, bool isEditable);

	protected abstract void RunStepsScan(
		TDocument doc,
		IDateFormatter dateFormatter,
		Policies.Config config,
		FileScanBuilder context);

	protected abstract void RunStepsClean(
		TDocument doc,
		IDateFormatter dateFormatter,
		Policies.Config config,
		FileCleaningBuilder context);

	public IEnumerable<IssueItem> CheckAccess(IPasswordResolver resolver, ResourceNode path, Stream source)
	{
		var issues = new List<Issue>();
		// Only the issues matter here: the decrypted package is discarded, and a readable file
		// yields an empty sequence.
		encryption.TryDecrypt(resolver, path, source, issues, out _);
		return issues.Select(i => new IssueItem(path, i));
	}

	public void Scan(Policies.Config config, ScanReportBuilder report, ResourceNode path, Stream source)
	{
		// A non-seekable stream records 0, but the finally block below never restores it.
		var position = source.CanSeek ? source.Position : 0;

		try
		{
			ScanCore(config, report, path, source);
		}
		finally
		{
			if (source.CanSeek)
			{
				source.Position = position;
			}
		}
	}

	private void ScanCore(Policies.Config config, ScanReportBuilder report, ResourceNode path, Stream source)
	{
		var context = report.WithPath(path);
		var issues = new List<Issue>();

		// Access failures are already turned into issues; they are copied into the report and no
		// document is opened.
		if (!encryption.TryDecrypt(config.PasswordResolver, path, source, issues, out var package))
		{
			issues.ForEach(i => report.Add(path, i));
			return;
		}

		TDocument document;
		try
		{
			document = Open(package.Stream, false);
		}
		catch (Exception e) when (e is not OutOfMemoryException)
		{
			report.Add(path, new Issue.LoadFailure(e.Message));
			return;
		}

		try
		{
			// The using disposes the document even when a step throws into the catch below.
			using var invariantDoc = document;
			var tempDateFormatter = new DateFormatter(config.Culture, config.TimeZone);
			RunStepsScan(document, tempDateFormatter, config, context);
		}
		catch (Exception e) when (e is not OutOfMemoryException)
		{
			report.Add(path, new Issue.EngineFailure(e.Message));
		}
	}

	public Stream Clean(Policies.Config config, CleaningReportBuilder report, ResourceNode path, Stream source)
	{
		// The copy is seekable, which TryDecrypt and the later rewinds rely on, and it keeps the
		// original bytes for the fallback paths.
		var memoryStream = source.ToMemoryStream();
		var issues = new List<Issue>();

		if (!encryption.TryDecrypt(config.PasswordResolver, path, memoryStream, issues, out var package))
		{
			issues.ForEach(i => report.Add(path, i));
			memoryStream.Position = 0;
			return memoryStream;
		}

		// Unencrypted input is edited in a second copy, so a failed step leaves memoryStream with
		// the original bytes. Decrypted output is copied into a memory stream of its own before
		// being opened for editing.
		var workStream = ReferenceEquals(package.Stream, memoryStream)
			? memoryStream.ToMemoryStream()
			: package.Stream.ToMemoryStream();

		TDocument document;
		try
		{
			document = Open(workStream, true);
		}
		catch (Exception e) when (e is not OutOfMemoryException)
		{
			report.Add(path, new Issue.LoadFailure(e.Message));
			// memoryStream still holds the input exactly as received (still encrypted, if it was),
			// because all edits went to workStream.
			return CreateFallbackStream(memoryStream);
		}

		// The scope is committed only after the steps and re-encryption succeed; on the
		// EngineFailure path it is never committed.
		var context = report.OpenScope();

		try
		{
			using var invariantDoc = document;
			var tempDateFormatter = new DateFormatter(config.Culture, config.TimeZone);
			RunStepsClean(document, tempDateFormatter, config, context.WithPath(path));
			RelationshipTarget.ReplaceMalformedWithSentinel(document);
		}
		catch (Exception e) when (e is not OutOfMemoryException)
		{
			report.Add(path, new Issue.EngineFailure(e.Message));
			return CreateFallbackStream(memoryStream);
		}

		// The document was disposed at the end of the try block above, before workStream is read
		// here.
		var result = encryption.Reencrypt(workStream, package);
		context.Commit();
		return result;
	}

	private MemoryStream CreateFallbackStream(MemoryStream memoryStream)
	{
		memoryStream.Position = 0;
		return memoryStream;
	}
}
