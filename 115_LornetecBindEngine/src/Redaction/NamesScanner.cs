using Lornetec.Bind.Engine.Jobs;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;
using Lornetec.Bind.Worker.Contracts;
using log4net;

namespace Lornetec.Bind.Engine.Redaction;

/// <summary>
/// The read-and-scan part of a suggest job. It reads each document's text and scans it for
/// personal names. It keeps what the scans found in the people index and builds the
/// suggestions from it.
/// </summary>
internal static class NamesScanner
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(NamesScanner));

    /// <summary>
    /// A suggest that can't go on, with the job error key to report.
    /// </summary>
    internal sealed class SuggestException(JobErrorKey errorKey, string detail)
        : Exception(detail)
    {
        public JobErrorKey ErrorKey { get; } = errorKey;
    }

    /// <summary>
    /// Reads each document's text and language. It scans the pages of documents in a scanned
    /// language and keys the spans per page. Documents without text and failed scans come back
    /// as rows. Reports documents done as it goes.
    /// </summary>
    internal static async Task<(List<SuggestDocument> Read, List<NotScannedDto> NotScanned,
            Dictionary<PageText, IReadOnlyList<PiiSpan>> Spans)>
        ScanAsync(BindEngine engine, ITextPreparation preparation,
            IReadOnlyList<LibraryDocument> documents, Action<int>? progress, CancellationToken ct)
    {
        // A missing text source or model fails the suggest before any document is read.
        IPageTextSource text = engine.Options.Text
            ?? throw new SuggestException(JobErrorKey.DocumentTextFailed, "no text source");
        IPiiScanner scanner = engine.Options.Pii
            ?? throw new SuggestException(JobErrorKey.ModelUnavailable, "no PII model");
        var read = new List<SuggestDocument>();
        var notScanned = new List<NotScannedDto>();
        // Keyed by the page instance, not its value, so two documents with equal page text keep
        // separate spans. Lookups must use the same PageText objects returned here.
        var spans = new Dictionary<PageText, IReadOnlyList<PiiSpan>>(
            ReferenceEqualityComparer.Instance);
        var done = 0;
        // Each record carries the library document itself.
        await foreach (var (doc, version, pages, notScannedRow) in ReachText.ReadAsync(text,
            preparation, engine.Prepared, documents, ct).ConfigureAwait(false))
        {
            if (pages is null)
            {
                // A record without pages carries its not-scanned row.
                notScanned.Add(notScannedRow!);
            }
            else
            {
                var language = await text.Language(version,
                    ReachText.Sha256(doc), ct).ConfigureAwait(false);
                // Documents in a language that is not scanned are still read and kept.
                read.Add(new(version, doc.Title, language, pages));
                if (SuggestRun.Scans(language))
                {
                    var (piis, scanRow) = await ScanAsync(scanner, doc,
                        version, pages, ct).ConfigureAwait(false);
                    if (scanRow is not null)
                        notScanned.Add(scanRow);
                    // Every page of a scanned document gets an entry, empty after a failed scan.
                    // Pages in an unscanned language get none, and Result reads them as empty.
                    foreach (var page in pages)
                        spans[page] = [.. piis.Where(s => s.Page == page.Page)];
                }
            }
            // Every document counts toward progress, including those left out, but nothing is
            // reported once cancellation is requested.
            if (!ct.IsCancellationRequested)
                progress?.Invoke(++done);
        }
        return (read, notScanned, spans);
    }

    /// <summary>
    /// Scans one document. A failed scan comes back as a row. A missing model fails the whole
    /// suggest.
    /// </summary>
    private static async Task<(IReadOnlyList<PiiSpan> Piis, NotScannedDto? NotScanned)>
        ScanAsync(IPiiScanner scanner, LibraryDocument doc, DocumentVersionRef version,
            IReadOnlyList<PageText> pages, CancellationToken ct)
    {
        try
        {
            var piis = await scanner.ScanAsync(version, pages, ct, PriorityClass.P1)
                .ConfigureAwait(false);
            return (piis, null);
        }
        catch (PiiScanException e) when (e.ErrorKey == "modelUnavailable")
        {
            // No model to scan with: the whole suggest fails. It is not kept as a row.
            throw new SuggestException(JobErrorKey.ModelUnavailable, e.Message);
        }
        catch (PiiScanException e)
        {
            Log.Warn($"pii.scan on {doc.Id} v{doc.AdoptedVersion} failed\n{FailureCause.Of(e)}");
            // Empty spans go back with the row, so the caller still maps each page of this
            // document.
            return ([], new(){
                DocumentId = doc.Id, DocumentTitle = doc.Title,
                Reason = NotScannedReason.Failed,
                Failure = TaskOutcomes.ReasonOf(e.ErrorKey)});
        }
    }

    /// <summary>
    /// The suggestions for the documents read. They are built from the spans found per page and
    /// the rows for the documents left out.
    /// </summary>
    internal static SuggestResult Result(
        IReadOnlyList<SuggestDocument> read,
        IReadOnlyList<NotScannedDto> notScanned,
        Dictionary<PageText, IReadOnlyList<PiiSpan>> spans,
        SuggestRequestDto r, IReadOnlySet<string> hide,
        IReadOnlyList<string>? named = null) =>
        SuggestRun.Run(read, r, Views.BuiltIns.Patterns, page => spans.GetValueOrDefault(
            page, []), [.. notScanned], hide, named);

    /// <summary>
    /// Keeps each document read and scanned in the people index and rescans the library's
    /// titles. It adds the spans of scanned documents this suggest did not read and returns
    /// those documents.
    /// </summary>
    internal static async Task<IReadOnlyList<ScannedDocument>> BesideAsync(
        BindEngine engine,
        IReadOnlyList<SuggestDocument> read,
        IReadOnlyList<NotScannedDto> notScanned,
        Dictionary<PageText, IReadOnlyList<PiiSpan>> spans,
        IReadOnlyList<LibraryDocument> library,
        CancellationToken ct)
    {
        // Only documents whose scan failed are kept out of the people index. Documents in an
        // unscanned language are still added, with no spans.
        var structural = notScanned
            .Where(n => n.Reason == NotScannedReason.Failed)
            .Select(n => n.DocumentId).ToHashSet(StringComparer.Ordinal);
        foreach (var doc in read.Where(d => !structural.Contains(d.Ref.DocumentId)))
        {
            engine.People.Add(new(doc, [.. doc.Pages.SelectMany(
                p => spans.GetValueOrDefault(p, []))]));
        }
        // A failed title scan is only logged. The suggest goes on with the spans already kept.
        try
        {
            await engine.People.TitlesNowAsync(
                library.ToDictionary(d => d.Id, d => d.Title, StringComparer.Ordinal),
                ct).ConfigureAwait(false);
        }
        catch (PiiScanException e)
        {
            Log.Warn($"find: titles not scanned for Names\n{FailureCause.Of(e)}");
        }
        // The scanned documents in the library that this suggest read no text of keep the
        // spans from their earlier scan.
        var others = engine.People.Others(
            [.. library.Select(ReachText.VersionOf)],
            read.Select(d => d.Ref.DocumentId).ToHashSet(StringComparer.Ordinal));
        // This writes into the caller's dictionary, so a later Result sees the spans of these
        // documents too.
        foreach (var other in others)
            foreach (var page in other.Document.Pages)
                spans[page] = [.. other.Spans.Where(s => s.Page == page.Page)];
        return others;
    }
}
