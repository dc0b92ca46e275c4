/*
 * Searches the page text of a matter's documents for terms and turns each text match into a
 * candidate redaction mark. Register binds two routes: redaction.search runs Search inline and
 * returns hits grouped by document, while redaction.find calls Find, which gathers the documents,
 * terms and name settings and starts a background job. FindAsync reads and matches documents while
 * counting page coverage, and ScanNamesAsync runs the names scanner and narrows its results to the
 * requested documents. Search and FindAsync both build hits through Match, whose segments carry
 * mark JSON from MarkBox. A document with any hit whose rectangles fail MarkRects.Check loses all
 * its hits and is reported as not read.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using Lornetec.Bind.Engine.Bridge;
using Lornetec.Bind.Engine.Jobs;
using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Engine.Operations;
using Lornetec.Bind.Engine.Operations.Kinds;
using Lornetec.Bind.Engine.Views;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;
using Lornetec.Bind.Worker.Contracts;
using log4net;

namespace Lornetec.Bind.Engine.Redaction;

internal static partial class FindRunner
{
    /// <summary>
    /// Pages whose OCR confidence is below this threshold are counted as low confidence in
    /// FindAsync's coverage; a page with no confidence value counts as 1 and is never low.
    /// </summary>
    internal const float LowOcr = 0.7f;

    private static readonly ILog Log = LogManager.GetLogger(typeof(FindRunner));

    /// <summary>
    /// What FindAsync returns: the versions whose hits were all markable, those hits, the documents
    /// skipped with a reason, and the page counts for coverage.
    /// </summary>
    private sealed record Searched(
        IReadOnlyList<DocumentVersionRef> Versions,
        IReadOnlyList<FindHit> Hits,
        IReadOnlyList<NotScannedDto> NotSearched,
        CoverageDto Coverage);

    /// <summary>
    /// Exception that carries a JobErrorKey alongside its message.
    /// </summary>
    private sealed class FindRunException(JobErrorKey key, string message) : Exception(message)
    {
        public JobErrorKey Key => key;
    }

    public static void Register(
        BindEngine engine,
        Func<IMatterSession, OperationEngine> ops,
        ITextPreparation preparation)
    {
        // The find route needs an open MatterSession; any other session type makes the handler
        // throw matterNotOpen before any job is created.
        engine.Router.HandleInMatter<FindRequestDto, RedactionFindResponse>("redaction.find",
            (s, r, _, _) => new RedactionFindResponse
            {
                JobId = Find(engine, s as MatterSession ?? throw new BindQueryException("matterNotOpen", null),
                    ops, preparation, r),
            });
        // The search route takes the engine's current session rather than one handed to it, and
        // fails with matterNotOpen when none is open.
        engine.Router.Handle<TermSearchRequestDto, TermSearchResultDto>("redaction.search",
            (r, _, ct) => Search(engine, engine.Sessions.Current ?? throw new BindQueryException("matterNotOpen", null),
                ops, r, ct));
    }

    /// <summary>
    /// <c>redaction.search</c>.
    /// </summary>
    private static async Task<TermSearchResultDto> Search(
        BindEngine engine,
        MatterSession session,
        Func<IMatterSession, OperationEngine> ops,
        TermSearchRequestDto r,
        CancellationToken ct)
    {
        (IReadOnlyList<LibraryDocument> documents, IReadOnlyList<TitleHitDto> titles) = await session.RunAsync(
            token =>
            {
                // The documents and titles are read inside session.RunAsync, so the view is taken
                // there and is not touched outside it.
                ViewMatter view = ViewHandlers.Read(session, ops, out _);
                return (view.DocumentsIn(r.Reach), view.TitlesIn(r.Reach));
            },
            ct).ConfigureAwait(false);
        // The query is compiled once and reused for every document read below.
        CompiledQuery query = TermFind.Query(r.Term, r.WholeWord, r.MatchCase);
        // A find request holding just the single search term, so Match and MarkBox can build mark
        // JSON with the caller's redaction set and reason code.
        FindRequestDto group = new()
        {
            PatternIds = [],
            Terms = [r.Term],
            MatterTerms = [],
            WholeWord = r.WholeWord,
            MatchCase = r.MatchCase,
            Reach = r.Reach,
            RedactionSetId = r.RedactionSetId,
            ReasonCode = r.ReasonCode,
        };
        // Each entry keeps the raw TextHit, which supplies position, snippet and rects, next to
        // the FindHit, which supplies the key used for the held lookup.
        List<(TextHit Hit, FindHit Made)> found = [];
        List<NotScannedDto> notScanned = [];
        IPageTextSource? text = engine.Options.Text;
        if (text is not null)
        {
            // Preparation is passed as null here, unlike in FindAsync.
            ConfiguredCancelableAsyncEnumerable<ReadDocument> reads = ReachText.ReadAsync(
                text, null, engine.Prepared, documents, ct).ConfigureAwait(false);
            await foreach ((LibraryDocument document, DocumentVersionRef at, IReadOnlyList<PageText>? pages,
                    NotScannedDto? missed) in reads)
            {
                // ReadAsync gives either pages or a not-scanned entry; when pages are null the
                // entry explains why.
                if (pages is null) { notScanned.Add(missed!); continue; }
                IReadOnlyList<(TextHit Hit, FindHit Made)> here = Match(at, pages, query, group);
                // One unmarkable hit drops the whole document, so a document is never returned
                // with only some of its hits.
                if (!Markable(here.Select(m => m.Made)))
                {
                    notScanned.Add(new NotScannedDto
                    {
                        DocumentId = document.Id,
                        DocumentTitle = document.Title,
                        Reason = NotScannedReason.NotRead,
                    });
                    continue;
                }
                found.AddRange(here);
            }
        }
        else notScanned.AddRange(documents.Select(d =>
            new NotScannedDto { DocumentId = d.Id, DocumentTitle = d.Title, Reason = NotScannedReason.NotRead }));
        // Asks the operation engine which of the found hits are held; the answer is matched by
        // HitKey below.
        IReadOnlySet<string> held = await session.RunAsync(
            _ => ops(session).Held(found.Select(f => f.Made).ToList()), ct).ConfigureAwait(false);
        List<TermSearchHitDto> hits = found.Select(f =>
        {
            // Only the first segment's page and rects are reported, so a hit that spans pages
            // shows where it starts.
            HitSegment first = f.Hit.Segments[0];
            return new TermSearchHitDto
            {
                DocumentId = f.Made.DocumentId,
                SourceVersion = f.Made.SourceVersion,
                Page = first.Page,
                Position = f.Hit.Position,
                Rects = first.Rects.Select(RectOf).ToList(),
                Snippet = f.Hit.Snippet,
                Held = held.Contains(f.Made.HitKey),
            };
        }).ToList();
        // Uses ordinal comparison so the title lookup uses the same exact id match as the grouping
        // below.
        Dictionary<string, string> titlesByDocument = documents.ToDictionary(d => d.Id, d => d.Title,
            StringComparer.Ordinal);
        // Documents with no hits get no row here; each row splits its hit count into header,
        // footer and body.
        List<TermSearchDocumentDto> byDocument = hits
            .GroupBy(h => h.DocumentId)
            .Select(g => new TermSearchDocumentDto
            {
                DocumentId = g.Key,
                DocumentTitle = titlesByDocument[g.Key],
                Header = g.Count(h => h.Position == HitPosition.Header),
                Footer = g.Count(h => h.Position == HitPosition.Footer),
                Body = g.Count(h => h.Position == HitPosition.Body),
            })
            .ToList();
        // Titles are matched separately from page text with the same word and case options.
        IReadOnlyList<TitleHitDto> inTitles = TermFind.InTitles(titles, r.Term, r.WholeWord, r.MatchCase);
        return new TermSearchResultDto
        {
            Total = hits.Count,
            Documents = byDocument,
            Hits = hits,
            NotSearched = notScanned,
            InTitles = inTitles,
        };
    }

    private static string Find(
        BindEngine engine,
        MatterSession session,
        Func<IMatterSession, OperationEngine> ops,
        ITextPreparation preparation,
        FindRequestDto r,
        long? since = null)
    {
        // The job id is taken first because it is both returned to the caller and used to register
        // the running job.
        string jobId = engine.NextJobId();
        ViewMatter view = ViewHandlers.Read(session, ops, out _);
        // A restart passes in the original since value, so a rerun keeps the first run's starting
        // point instead of the current RunStart.
        long since0 = since ?? ops(session).RunStart;
        // Manual matter terms not meant for redaction.
        List<string> terms = view.Terms
            .Where(t => t.Use != MatterTermUse.Redact && t.Origin == OperationPayloadsAddMatterTermsOrigin.Manual)
            .Select(t => t.Text).ToList();
        FindRunDto run = new()
        {
            GroupId = "",
            Terms = [.. r.Terms, .. r.MatterTerms],
            At = MatterJson.IsoNow(engine.Clock.UtcNow),
            Tx = -1,
            Request = r,
        };
        IReadOnlyList<LibraryDocument> documents = view.DocumentsIn(r.Reach);
        IReadOnlyList<LibraryDocument> library = view.DocumentsIn(new ReachLibrary());
        FindPatterns patterns = engine.Settings.FindPatterns();
        ReachBundle? nameBundle = r.Reach as ReachBundle;
        ReachSection? nameSection = r.Reach as ReachSection;
        string? nameBundleId = nameBundle?.BundleId ?? nameSection?.BundleId;
        // The names pass runs only when a requested pattern id, after Unalias, names a known
        // pattern, suggestions are enabled, and the reach is not in a bundle whose pack sets
        // SuggestTerms to false; names then holds the matter's redaction terms.
        HashSet<string>? names = SuggestCoverage.Unalias(r.PatternIds).Any(id => patterns.PatternIndex.ContainsKey(id))
                                 && engine.Settings.SuggestionsEnabled
                                 && (nameBundleId is null || view.PackOf(view.Bundle(nameBundleId)).SuggestTerms != false)
            ? view.Terms.Where(t => t.Use == MatterTermUse.Redact)
                .Select(t => t.Text).ToHashSet(StringComparer.Ordinal)
            : null;
        IReadOnlyList<NameTerm> known = names is not null
            ? ops(session).KnownNames()
            : Array.Empty<NameTerm>();
        // The job's step count is one per document, or two when names are scanned; an empty reach
        // still counts as one, so 3 documents with names give 6 and 0 documents without names give
        // 1.
        int total = Math.Max(1, documents.Count) * (names is null ? 1 : 2);
        // The last argument rebuilds the job by calling Find again with the same request and since
        // value.
        engine.RunningJobs.Start(session, jobId,
            BackgroundJobs.Row(jobId, JobKind.Find, new Dictionary<string, object?>
            {
                ["terms"] = string.Join(", ", run.Terms),
            }, total, null, null),
            ct => RunFindAsync(engine, session, ops, preparation, jobId, r, documents, library, patterns,
                terms, names, known, run, since0, total, ct),
            () => Find(engine, session, ops, preparation, r, since0));
        return jobId;
    }

    private static async Task<(IReadOnlyList<NameTerm> KnownNames, IReadOnlyList<NotScannedDto> NotScanned)> ScanNamesAsync(
        BindEngine engine,
        ITextPreparation preparation,
        IReadOnlyList<LibraryDocument> documents,
        IReadOnlyList<LibraryDocument> library,
        FindRequestDto r,
        IReadOnlySet<string> hide,
        IReadOnlyList<NameTerm> known,
        Action<int> progress,
        CancellationToken ct)
    {
        // Only NamesScanner.SuggestException is caught; cancellation and other errors pass to the
        // caller.
        try
        {
            (List<SuggestDocument> scanned, List<NotScannedDto> notRead, Dictionary<PageText, IReadOnlyList<PiiSpan>> ran) =
                await NamesScanner.ScanAsync(engine, preparation, documents, progress, ct).ConfigureAwait(false);
            // BesideAsync adds library documents beside the scanned ones, and the combined list
            // feeds the result below.
            IReadOnlyList<ScannedDocument> beside = await NamesScanner.BesideAsync(
                engine, scanned, notRead, ran, library, ct).ConfigureAwait(false);
            List<SuggestDocument> all =
            [
                .. scanned,
                .. beside.Select(o => o.Document),
            ];
            // The hide set is passed through so the scanner's result leaves those terms out.
            SuggestResult update = NamesScanner.Result(all, notRead, ran, new SuggestRequestDto { Find = r },
                hide, null);
            // Not-scanned entries are kept only for documents in the requested reach, since the
            // library documents added above may also report some.
            HashSet<string> onShelf = documents.Select(d => d.Id)
                .ToHashSet(StringComparer.Ordinal);
            return (DecisionGroups.WithKnown(known, DecisionGroups.Names(update)),
                NamesNotScanned(update.NotScanned.Where(n => onShelf.Contains(n.DocumentId))));
        }
        catch (NamesScanner.SuggestException e)
        {
            // On a scanner failure a warning is logged and a null names list with no not-scanned
            // entries is returned.
            Log.Warn("find: Names not searched\n" + FailureCause.Of(e));
            return (null!, Array.Empty<NotScannedDto>());
        }
    }

    /// <summary>
    /// Rewrites scanner not-scanned entries as NamesNotChecked for the find result.
    /// </summary>
    internal static IReadOnlyList<NotScannedDto> NamesNotScanned(
        IEnumerable<NotScannedDto> notScanned)
    {
        List<NotScannedDto> transient = [];
        // Page lists survive only for LowConfidence and PartlyRead entries, where only some pages
        // are affected; other reasons drop them.
        transient.AddRange(notScanned.Select(n => new NotScannedDto
        {
            DocumentId = n.DocumentId,
            DocumentTitle = n.DocumentTitle,
            Reason = NotScannedReason.NamesNotChecked,
            Pages = n.Reason is NotScannedReason.LowConfidence or NotScannedReason.PartlyRead ? n.Pages : null,
        }));
        return transient;
    }

    private static async Task<Searched> FindAsync(
        IPageTextSource text,
        ITextPreparation preparation,
        PreparationStates prepared,
        IReadOnlyList<LibraryDocument> documents,
        CompiledQuery query,
        FindRequestDto r,
        Action<int> progress,
        CancellationToken ct)
    {
        // Only versions whose hits were all markable are collected here.
        List<DocumentVersionRef> audited = [];
        List<FindHit> hits = [];
        List<NotScannedDto> notSearched = [];
        int searched = 0;
        int lowConfidence = 0;
        int textless = 0;
        int sourceLayer = 0;
        int read = 0;
        // Unlike Search, this read passes the preparation service through to ReachText.
        await foreach ((LibraryDocument document, DocumentVersionRef at, IReadOnlyList<PageText>? pages,
                NotScannedDto? missed) in ReachText
            .ReadAsync(text, preparation, prepared, documents, ct).ConfigureAwait(false))
        {
            try
            {
                if (pages is null)
                {
                    notSearched.Add(missed!);
                    // Only documents with no text add to the NoText page count; other skip reasons
                    // add nothing.
                    if (missed!.Reason == NotScannedReason.NoText) textless += document.PageCount;
                    continue;
                }
                // Searched and SourceLayer count every page of a read document, while
                // LowConfidence counts only pages under LowOcr.
                searched += document.PageCount;
                if (document.Ocr != OcrState.None) sourceLayer += document.PageCount;
                lowConfidence += pages.Count(p => p.Confidence.GetValueOrDefault(1f) < LowOcr);
                List<FindHit> here = Match(at, pages, query, r)
                    .Select(f => f.Made).ToList();
                // An unmarkable hit puts the whole document in notSearched as not read, after its
                // pages have already been counted as searched.
                if (!Markable(here))
                {
                    notSearched.Add(new NotScannedDto
                    {
                        DocumentId = document.Id,
                        DocumentTitle = document.Title,
                        Reason = NotScannedReason.NotRead,
                    });
                    continue;
                }
                audited.Add(at);
                hits.AddRange(here);
            }
            finally
            {
                // Progress rises once per document, even for skipped ones, and stops being
                // reported after cancellation.
                if (!ct.IsCancellationRequested) progress(++read);
            }
        }
        return new Searched(audited, hits, notSearched, new CoverageDto
        {
            Searched = searched,
            LowConfidence = lowConfidence,
            NoText = textless,
            SourceLayer = sourceLayer,
        });
    }

    /// <summary>
    /// Runs the compiled query over the pages wrapped in a DocumentText with empty text fields and
    /// no fonts, and pairs each raw hit with a FindHit.
    /// </summary>
    internal static IReadOnlyList<(TextHit Hit, FindHit Made)> Match(
        DocumentVersionRef version, IReadOnlyList<PageText> pages, CompiledQuery query, FindRequestDto r) =>
        Matcher.Match(version.DocumentId,
                new DocumentText("", "", pages, Array.Empty<FontInfo>()), query)
            .Select(hit => (hit, new FindHit(hit.HitKey, version.DocumentId, version.SourceVersion,
                hit.CriterionId, ViewJson.Name(hit.Origin), hit.Snippet,
                hit.Confidence is float c ? double.Parse(c.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture) : null,
                hit.Segments.Select(s => (s.Page, MarkBox(s, r))).ToList())
            {
                Covers = hit.Covers,
                Position = hit.Position,
                Text = hit.Text,
                Group = hit.Group,
            })).ToList();

    /// <summary>
    /// True only when every segment of every hit has rects that MarkRects.Check accepts by
    /// returning null; an empty set of hits is markable.
    /// </summary>
    internal static bool Markable(IEnumerable<FindHit> hits) =>
        hits.All(h => h.Segments.All(s => MarkRects.Check(
            MatterJson.Read<List<PdfRect>>(s.Item2["rects"])) is null));

    /// <summary>
    /// Builds the mark JSON for one hit segment: a text-anchored box in the request's redaction
    /// set, with geometry and reason code filled in after.
    /// </summary>
    private static JsonObject MarkBox(HitSegment segment, FindRequestDto r)
    {
        JsonObject box = new()
        {
            ["anchor"] = "text",
            ["redactionSetId"] = r.RedactionSetId,
        };
        // MarkGeometry.Text writes the segment's rects, glyphs and boxes into the box; Markable
        // later reads its rects key.
        MarkGeometry.Text(box, segment.Rects, segment.Glyphs, segment.Boxes);
        MatterJson.Put(box, "reasonCode", r.ReasonCode);
        return box;
    }

    /// <summary>
    /// Turns a quad into an x, y, w, h JSON object through RectOf, so the same minimum size
    /// applies.
    /// </summary>
    private static JsonObject FromQuad(Quad quad)
    {
        PdfRect rect = RectOf(quad);
        return new JsonObject
        {
            ["x"] = rect.X,
            ["y"] = rect.Y,
            ["w"] = rect.W,
            ["h"] = rect.H,
        };
    }

    /// <summary>
    /// Gives the axis-aligned box around the quad's four corners, with each side at least one unit
    /// long.
    /// </summary>
    internal static PdfRect RectOf(Quad q)
    {
        float[] xs = [q.P0.X, q.P1.X, q.P2.X, q.P3.X];
        float[] ys = [q.P0.Y, q.P1.Y, q.P2.Y, q.P3.Y];
        (double x, double w) = Extent(xs.Min(), xs.Max());
        (double y, double h) = Extent(ys.Min(), ys.Max());
        return new PdfRect { X = x, Y = y, W = w, H = h };
    }

    /// <summary>
    /// Start and length of a span, widened to at least one unit around its centre.
    /// </summary>
    internal static (double Start, double Length) Extent(float min, float max)
    {
        // A span under one unit becomes a one-unit span around its middle, so min 10 and max 10.4
        // give start 9.7 and length 1; a NaN difference also takes this path.
        if (!(max - min >= 1d)) return ((min + max) / 2d - 0.5, 1d);
        // Spans of one unit or more keep their own start and length, so 10 to 15 gives start 10
        // and length 5.
        return (min, max - min);
    }
}
