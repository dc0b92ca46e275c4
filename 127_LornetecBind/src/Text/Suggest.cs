using System.Text.RegularExpressions;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Text;

// The suggest verb's result: what the engine found, not yet editorial. The client applies its
// threshold, categories, and synonym overrides at display time, so the result is safe to cache
// and to recompute after a rule tweak without rescanning.
public sealed record SuggestResult(
    int DocumentsScanned,
    SuggestionGrouping Grouping,
    IReadOnlyList<NotScannedDto> NotScanned)
{
    public SuggestResultDto ToDto() => new()
    {
        DocumentsScanned = DocumentsScanned,
        Groups = new List<SuggestionGroupDto>(Grouping.Groups.Select(g => new SuggestionGroupDto
        {
            Id = g.Id,
            Category = g.Category,
            Label = g.Label,
            Suggestions = new List<SuggestionDto>(g.Suggestions.Select(s => new SuggestionDto
            {
                Id = s.Id,
                Text = s.Text,
                Occurrences = s.Occurrences,
                Documents = s.Documents,
                Snippet = s.Snippet,
                CoveredBy = s.CoveredBy,
                Variants = s.Variants.Count > 0 ? s.Variants : null,
                Demoted = s.DemotedBy is { } r ? new SuggestionDemotedDto { Reason = r } : null,
            })),
        })),
        // The demoted bucket is an editorial choice for the client to render or not, but the hide pass
        // that feeds it isn't something the client can recompute, so the engine's count travels alongside.
        Hidden = Grouping.Hidden,
        NotScanned = NotScanned,
    };
}

// The whole suggest verb: scan every readable page, judge every detected span, resolve the judged
// ones into grouped suggestions, and recount each suggestion's term across the scanned documents.
// A document that is not English, or whose pages all lack readable text, is reported as NotScanned
// instead of being scanned to nothing; so are the single pages below the OCR floor or without text.
public static class SuggestRun
{
    // Recognition confidence below which a page is reported as unrecognized rather than scanned.
    public const float OcrFloor = 0.6f;

    // Any run of whitespace, collapsed to a single space in a term.
    private static readonly Regex Whitespace = JsRegex.Create(
        @"[\t\n\v\f\r \u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000\ufeff]+");

    // A line break behind a hyphenated letter, together with the whitespace that follows it, so a word
    // the layout broke at its hyphen (`day-\ncare`) joins back up with the hyphen kept.
    private static readonly Regex BoundaryWhitespace = new(
        @"(?<=\p{L}-)[ \t]*\r?\n[\t\n\v\f\r \u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000\ufeff]*",
        RegexOptions.CultureInvariant);

    /// <summary>
    /// A page with no confidence is never below the floor. A page at 0.59 is unrecognized, while
    /// one at 0.6 is scanned.
    /// </summary>
    public static bool BelowOcrFloor(PageText page) => (page.Confidence ?? 1f) < OcrFloor;

    // A document without a stated language is taken as English.
    public static bool Scans(string? language) => language is null or "en";

    public static SuggestResult Run(
        IEnumerable<SuggestDocument> documents,
        SuggestRequestDto request,
        IReadOnlyList<PatternDto> patterns,
        Func<PageText, IReadOnlyList<PiiSpan>> detect,
        IReadOnlyList<NotScannedDto> blocked,
        IReadOnlySet<string>? hide = null,
        IEnumerable<string>? named = null)
    {
        // Blocked entries lead the report and are copied, so the caller's list is left untouched.
        var notScanned = new List<NotScannedDto>(blocked);
        var pages = new List<SuggestPage>();
        var scanned = 0;

        foreach (var doc in documents)
        {
            var documentId = doc.Ref.DocumentId;
            // Blocked documents are already reported and are not counted as scanned.
            if (blocked.Any(b => b.DocumentId == documentId)) continue;

            // This list holds the pages NaturalText.Reads rejects; they are reported as
            // NoTextLayer and kept out of detection.
            var readable = doc.Pages.Where(p => !NaturalText.Reads(p)).Select(p => p.Page).ToList();

            // A document is scanned only when its language scans and at least one page passes
            // Reads. A document with no pages passes too, and counts as scanned with nothing to
            // detect.
            if (Scans(doc.Language) && !(readable.Count > 0 && readable.Count == doc.Pages.Count))
            {
                scanned++;
                var unrecognised = doc.Pages.Where(BelowOcrFloor).Select(p => p.Page).ToList();

                if (unrecognised.Count > 0)
                    notScanned.Add(new NotScannedDto
                    {
                        DocumentId = documentId,
                        DocumentTitle = doc.Title,
                        Reason = NotScannedReason.Unrecognized,
                        Pages = unrecognised,
                    });
                if (readable.Count > 0)
                    notScanned.Add(new NotScannedDto
                    {
                        DocumentId = documentId,
                        DocumentTitle = doc.Title,
                        Reason = NotScannedReason.NoTextLayer,
                        Pages = readable,
                    });

                // A page below the floor that also fails Reads appears in both reports above. It
                // is skipped here either way.
                foreach (var page in doc.Pages.Where(p => !BelowOcrFloor(p) && !readable.Contains(p.Page)))
                    pages.Add(new SuggestPage(doc.Ref, page, detect(page)));
            }
            else
            {
                // Non-English documents and documents where every page fails Reads share the
                // NoTextLayer reason. Only Language tells them apart, and no page list is
                // attached.
                notScanned.Add(new NotScannedDto
                {
                    DocumentId = documentId,
                    DocumentTitle = doc.Title,
                    Reason = NotScannedReason.NoTextLayer,
                    Language = doc.Language,
                });
            }
        }

        var grouping = EntityResolver.Resolve(
            pages,
            SuggestCoverage.From(request.Find, patterns, named),
            request.UncoveredOnly ?? false,
            hide).Grouping;

        return new SuggestResult(
            scanned,
            Recount(grouping, documents.Where(d => blocked.All(b => b.DocumentId != d.Ref.DocumentId)), request.Find),
            notScanned);
    }

    // Each suggestion's occurrence and document counts, recounted by finding its term across every
    // unblocked document with the request's whole-word and match-case settings.
    private static SuggestionGrouping Recount(
        SuggestionGrouping grouping,
        IEnumerable<SuggestDocument> documents,
        FindRequestDto find)
    {
        // Recounting reads every page of every unblocked document, including non-English documents
        // and pages left out of detection.
        var readings = documents
            .Select(d => (DocumentId: d.Ref.DocumentId, Readings: TermFind.Pages(d.Pages)))
            .ToList();

        return grouping with
        {
            Groups = [.. grouping.Groups.Select(g => g with
            {
                Suggestions = [.. g.Suggestions.Select(s =>
                {
                    var query = TermFind.Query(s.Text, find.WholeWord, find.MatchCase);
                    // There is one count per document. For counts [3, 0, 1] the suggestion gets
                    // Occurrences 4 and Documents 2.
                    var counts = readings.Select(r => TermFind.Count(r.Readings, query)).ToList();
                    return s with
                    {
                        Occurrences = counts.Sum(),
                        Documents = counts.Count(n => n > 0),
                    };
                })],
            })],
        };
    }

    /// <summary>
    /// Hyphen breaks are joined before whitespace is collapsed, so "day-\ncare" becomes "day-care"
    /// rather than "day- care".
    /// </summary>
    public static string TermOf(string spanText) =>
        Whitespace.Replace(BoundaryWhitespace.Replace(spanText, ""), " ");

    /// <summary>
    /// Substring throws when a span runs past the page text, so spans must lie within it.
    /// </summary>
    public static IEnumerable<Occurrence> Judge(DocumentVersionRef document, PageText page, IEnumerable<PiiSpan> spans) =>
        spans.Select(s => new Occurrence(
            document,
            s,
            TermOf(page.Text.Substring(s.Start, s.Length)),
            Snippet.Of(page.Text, s.Start, s.End),
            SuppressionRules.Judge(page, s).Reason));
}
