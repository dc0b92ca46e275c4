/*
 * Finds every place where a compiled query's criteria occur in a document's page texts and reports
 * each place as page-anchored hits. Readings flattens the pages into runs in two ways: the whole
 * document with band lines left out, and each page alone. A run can have a form that rejoins words
 * hyphenated at line ends and a form that keeps the hyphen. Each run is normalised, searched with
 * one cached regex per criterion, and mapped back to raw page offsets. Hits then pass through
 * Resolve, which drops hits lying inside longer ones, before being sorted and numbered. Match adds
 * geometry, confidence, snippet and band position to each hit.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Text;

public static class Matcher
{
    /// <summary>
    /// Compiled regexes are shared across queries and keyed by the exact pattern string, compared
    /// ordinally.
    /// </summary>
    private static readonly ConcurrentDictionary<string, Regex> RegexCache =
        new (StringComparer.Ordinal);
    /// <summary>
    /// Holds one (regex, check) pair per criterion for each query instance, built on first use by
    /// Compile. Because the table is weak, an entry goes away with the query it belongs to.
    /// </summary>
    private static readonly ConditionalWeakTable<CompiledQuery, (Regex, PatternCheck)[]> CriteriaRegexes = new ();

    public static IEnumerable<TextHit> Match (string documentId, DocumentText document,
        CompiledQuery query)
    {
        // Bands maps (page, line) pairs to a position value. IsBand and the Position lookup below
        // both read from it, so the same band lines are treated alike for snippets and positions.
        var bands = Furniture.Bands(document);
        var pages = document.Pages;
        IReadOnlyList<string> texts = [.. pages.Select(p => p.Text)];
        return Hits(texts, IsBand, query).Select(h =>
        {
            var criterion = query.Criteria[h.Criterion];
            var segments = h.Segments.Select(Segment).ToList();
            // A hit is only as confident as its weakest span, so the minimum is taken over every
            // span on every page it touches.
            var confidence = h.Segments
                .SelectMany(s => s.Spans.Select(span => HitGeometry.Confidence(pages[s.PageIndex], span)))
                .Min();
            // The start is a raw index into the page text, so counting the '\n' characters before
            // it gives the same zero-based line number that Formatting.Run uses when it numbers
            // lines.
            var (page, start) = (h.Segments[0].PageIndex, h.Segments[0].Spans[0].Start);

            // The ordinal is counted per criterion and first page in Hits. It keeps two hits of
            // one criterion on the same page apart in the ID.
            return new TextHit($"hit-{documentId}-{segments[0].Page}-{criterion.Id}-{h.Ordinal}",
                segments, criterion.Id, criterion.Origin, confidence)
            {
                Snippet = h.Run.SnippetAt(h.Span, h.Segments, IsBand),
                Text = h.Run.Text.Substring(h.Span.Start, h.Span.Length),
                Covers = Covers(query, h.Criterion, h.Culprits),
                Position = bands.GetValueOrDefault((page, pages[page].Text.AsSpan(0, start).Count('\n')), default),
                Group = (criterion as Criterion.Term)?.Group,
            };
        });

        bool IsBand (int p, int line) => bands.ContainsKey((p, line));

        // Converts one page's raw spans into a HitSegment, carrying rectangles, glyph identity and
        // boxes computed from that page's glyphs for the same spans.
        HitSegment Segment (SegmentSpans s)
        {
            var page = pages[s.PageIndex];
            var segment = new HitSegment(page.Page, s.Spans,
                [.. s.Spans.SelectMany(span => HitGeometry.Rects(page.Glyphs, span))])
            {
                Glyphs = HitGeometry.Identity(page.Glyphs, s.Spans),
            };
            segment = segment with { Boxes = [.. s.Spans.SelectMany(span => HitGeometry.Boxes(page.Glyphs, span))] };
            return segment;
        }
    }

    /// <summary>
    /// Gives the same sorted, resolved and numbered hits as Match, but only as criterion index,
    /// ordinal, page spans and covered criterion IDs, without any page geometry.
    /// </summary>
    public static List<(int Criterion, int Ordinal, IReadOnlyList<SegmentSpans>, IReadOnlyList<string>)> Ranges(
        IReadOnlyList<string> pages, Func<int, int, bool> furniture, CompiledQuery query) =>
        Hits(pages, furniture, query)
            .Select(h => (h.Criterion, h.Ordinal, h.Segments, Covers(query, h.Criterion, h.Culprits)))
            .ToList();

    /// <summary>
    /// Turns the indices of swallowed criteria into IDs. It leaves out the hit's own ID and
    /// repeats, since one longer hit can swallow several hits of the same criterion.
    /// </summary>
    private static IReadOnlyList<string> Covers(CompiledQuery q, int criterion, IReadOnlyList<int> culprits) =>
        [.. culprits.Select(c => q.Criteria[c].Id).Where(id => id != q.Criteria[criterion].Id).Distinct(StringComparer.Ordinal)];

    public static Readings Read (IReadOnlyList<string> pages, Func<int, int, bool> furniture) =>
        new (pages, furniture);

    /// <summary>
    /// Counts hits after containment has been resolved, so a term lying inside a longer hit adds
    /// nothing to the count.
    /// </summary>
    public static int Count (Readings readings, CompiledQuery query) => Hits(readings, query).Count;

    private static List<(int Criterion, int Ordinal, IReadOnlyList<SegmentSpans> Segments, Formatting Run, HitSpan Span, IReadOnlyList<int> Culprits)> Hits (
        IReadOnlyList<string> pages, Func<int, int, bool> furniture, CompiledQuery query) =>
        Hits(Read(pages, furniture), query);

    private static List<(int Criterion, int Ordinal, IReadOnlyList<SegmentSpans> Segments, Formatting Run, HitSpan Span, IReadOnlyList<int> Culprits)> Hits (
        Readings readings, CompiledQuery query)
    {
        var pages = readings.Pages;
        var found = new List<(int Criterion, IReadOnlyList<SegmentSpans> Segments, Formatting Run, HitSpan Span)>();
        var seen = new HashSet<string>(StringComparer.Ordinal);
        // Each criterion is searched in every run. The same text is therefore usually found
        // several times: in the whole-document run, in its own page's run, and in both the joined
        // and unjoined forms.
        var regexes = CriteriaRegexes.GetValue(query, Compile);
        for (var c = 0; c < regexes.Length; c++)
        {
            var (regex, check) = regexes[c];
            foreach (var (run, (text, back)) in readings.Runs)
            {
                // FindHits works on the normalised text, and back maps each span into the run's
                // own character indices, which is what run.Segments expects.
                foreach (var span in FindHits(regex, check, text).Select(back))
                {
                    var segments = run.Segments(pages, span.Start, span.Start + span.Length);
                    // The key is the criterion index plus the raw page spans, so repeats of one
                    // place from different runs collapse to the first one found. An empty segment
                    // list means the range held only inserted separators.
                    if (segments is { Count: > 0 } &&
                        seen.Add($"{c}|{string.Join(";", segments.Select(s => $"{s.PageIndex}:{string.Join(",", s.Spans)}"))}"))
                        found.Add((c, segments, run, span));
                }
            }
        }

        var hits = Resolve(found);
        // List.Sort is not stable, so each hit's index in Resolve's output serves as the final
        // tie-breaker after page, start and criterion.
        var order = hits.Select((h, n) => (h, n)).ToDictionary(x => x.h, x => x.n);
        hits.Sort((a, b) =>
        {
            if (a.Segments[0].PageIndex != b.Segments[0].PageIndex)
                return a.Segments[0].PageIndex.CompareTo(b.Segments[0].PageIndex);
            var (startA, startB) = (a.Segments[0].Spans[0].Start, b.Segments[0].Spans[0].Start);
            if (startA != startB) return startA.CompareTo(startB);
            if (a.Criterion != b.Criterion) return a.Criterion.CompareTo(b.Criterion);
            return order[a].CompareTo(order[b]);
        });

        // Ordinals restart at zero for each (criterion, first page) pair. For example, the second
        // hit of criterion 1 on page 3 gets ordinal 1.
        var ordinals = new Dictionary<(int, int), int>();
        return hits.Select(h =>
        {
            var key = (h.Criterion, h.Segments[0].PageIndex);
            var ordinal = ordinals.GetValueOrDefault(key);
            ordinals[key] = ordinal + 1;
            return (h.Criterion, ordinal, h.Segments, h.Run, h.Span, h.Culprits);
        }).ToList();
    }

    /// A hit lying wholly inside a longer one is dropped; the longer one records the criterion it covered.
    private static List<(int Criterion, IReadOnlyList<SegmentSpans> Segments, Formatting Run, HitSpan Span, IReadOnlyList<int> Culprits)> Resolve (
        List<(int Criterion, IReadOnlyList<SegmentSpans> Segments, Formatting Run, HitSpan Span)> hits)
    {
        // Kept maps a hit's index in the input list to the criteria it swallowed. ByPage indexes
        // kept hits under every page they touch, so containment checks only look at candidates on
        // the inner hit's first page.
        var kept = new Dictionary<int, List<int>>();
        var byPage = new Dictionary<int, List<int>>();
        // Longest first, so any hit that could contain this one has already been decided. On equal
        // length the lower criterion index wins. For example, if criterion 1 and criterion 2 both
        // match "York" exactly, criterion 1 is kept and records 2.
        foreach (var (hit, n) in hits.Select((h, n) => (h, n))
                     .OrderByDescending(x => Length(x.h.Segments))
                     .ThenBy(x => x.h.Criterion))
        {
            var segments = hit.Segments;
            if (byPage.TryGetValue(segments[0].PageIndex, out var onPage))
            {
                // A hit is dropped if it fits inside any kept hit, even one of its own criterion.
                // Only covering hits of a different criterion record it as a culprit.
                var covering = onPage.Where(k => Within(segments, hits[k].Segments)).ToList();
                if (covering.Count > 0)
                {
                    foreach (var k in covering.Where(k => hit.Criterion != hits[k].Criterion))
                        kept[k].Add(hit.Criterion);
                    continue;
                }
            }

            kept[n] = new List<int>();
            foreach (var segment in segments)
            {
                if (!byPage.TryGetValue(segment.PageIndex, out var list)) byPage[segment.PageIndex] = list = new();
                list.Add(n);
            }
        }

        // Survivors come back in their original found order, each with its possibly empty culprit
        // list.
        return hits.Select((h, n) => (h, n))
            .Where(x => kept.ContainsKey(x.n))
            .Select(x => (x.h.Criterion, x.h.Segments, x.h.Run, x.h.Span, (IReadOnlyList<int>)kept[x.n]))
            .ToList();
    }

    private static (string Text, Func<HitSpan, HitSpan> Back) Normalise (string text)
    {
        // The reference comparison is a fast path: when normalisation returns the very same
        // string, offsets need no mapping.
        if ((object)TextNormalizer.Normalize(text) == text) return (text, s => s);

        var shown = new StringBuilder(text.Length);
        var starts = new List<int>(text.Length);
        var ends = new List<int>(text.Length);
        // Every character of a piece records the raw range it came from. If two raw characters
        // compose into one shown character, that character maps back to both of them.
        TextNormalizer.Walk(text, (start, end, composed) =>
        {
            var piece = composed ?? text.Substring(start, end - start);
            for (var i = 0; i < piece.Length; i++)
            {
                starts.Add(start);
                ends.Add(end);
            }
            shown.Append(piece);
        });
        return (shown.ToString(), s =>
        {
            // A span starting past the last shown character maps to the end of the raw text. The
            // end comes from the source range of the last shown character in the span.
            var from = s.Start < starts.Count ? starts[s.Start] : text.Length;
            return new HitSpan(from, (s.Length > 0 ? ends[s.Start + s.Length - 1] : from) - from);
        });
    }

    public static IEnumerable<HitSpan> FindHits (Regex regex, PatternCheck check, string text) =>
        AllHits(regex, check, text).Where(h => !h.Failed).Select(h => h.Span);

    public static IEnumerable<(HitSpan Span, bool Failed)> AllHits (Regex regex, PatternCheck check, string text)
    {
        var at = 0;
        // Allowing at == text.Length lets the regex run once at the very end of the text.
        while (at <= text.Length)
        {
            var match = regex.Match(text, at);
            if (!match.Success) yield break;
            if (match.Length == 0)                                 // \b* and friends match the empty string; an endless hit helps no one
            {
                at = match.Index + 1;
                continue;
            }
            var failed = !PatternChecks.Passes(check, match.Value);
            yield return (new HitSpan(match.Index, match.Length), failed);
            // After a failed check the search resumes one character later, so a shorter
            // overlapping match can still be found. After a pass it resumes past the match, so
            // passing hits never overlap.
            at = failed ? match.Index + 1 : match.Index + match.Length;
        }
    }

    public static Regex RegexOf(string pattern)
    {
        // Once more than 256 patterns are held, any unseen pattern empties the whole cache before
        // it is added. This bounds the cache's size at the cost of recompiling patterns.
        if (RegexCache.Count > 256 && !RegexCache.ContainsKey(pattern)) RegexCache.Clear();
        return RegexCache.GetOrAdd(pattern, key => new Regex(key, RegexOptions.Compiled | RegexOptions.CultureInvariant));
    }

    /// <summary>
    /// Patterns use their own check. Terms are turned into a regex using the query's whole-word and
    /// case settings, and always use the LetterBounded check. Any other criterion kind throws.
    /// </summary>
    private static (Regex, PatternCheck)[] Compile(CompiledQuery query) => query.Criteria.Select(
            criterion => criterion switch
            {
                Criterion.Pattern pattern => (RegexOf(pattern.Regex), pattern.Check),
                Criterion.Term term => (RegexOf(QueryCompiler.TermRegex(term.Text, query.WholeWord, query.MatchCase)),
                    PatternCheck.LetterBounded),
                _ => throw new ArgumentOutOfRangeException(nameof(query)),
            }).ToArray();

    internal static int Length (IReadOnlyList<SegmentSpans> segments) =>
        segments.Sum(s => s.Spans.Sum(x => x.Length));

    /// <summary>
    /// Inner lies within outer when each of its spans fits inside a single span of the first outer
    /// segment on the same page. Only that first segment per page is consulted.
    /// </summary>
    internal static bool Within (IReadOnlyList<SegmentSpans> inner, IReadOnlyList<SegmentSpans> outer) =>
        inner.All(s => outer.FirstOrDefault(o => o.PageIndex == s.PageIndex) is { } other &&
                       s.Spans.All(x => other.Spans.Any(o => o.Start <= x.Start && x.Start + x.Length <= o.Start + o.Length)));

    /// The runs a query is matched against: the whole document without its bands, then each page on its own.
    public sealed class Readings
    {
        internal IReadOnlyList<string> Pages { get; }

        internal IReadOnlyList<(Formatting Run, (string Text, Func<HitSpan, HitSpan> Back) Shown)> Runs { get; }

        internal Readings(IReadOnlyList<string> pages, Func<int, int, bool> furniture)
        {
            Pages = pages;
            // Whole-document runs drop lines that furniture marks as bands. Per-page runs keep
            // every line, so text inside a band can still be found there.
            Runs = [.. RunsOf(0, pages.Count, (p, line) => !furniture(p, line))
                .Concat(Enumerable.Range(0, pages.Count).SelectMany(p => RunsOf(p, p + 1, (_, _) => true)))
                .Select(r => (r, Normalise(r.Text)))];
        }

        private IEnumerable<Formatting> RunsOf (int from, int to, Func<int, int, bool> keep)
        {
            var joined = Formatting.Run(Pages, from, to, keep, true);
            // A second, unjoined run is built only when the joined run actually merged a
            // hyphenated line break. The hit's text is then searched both with and without the
            // hyphen.
            return joined.HasKind ? [joined, Formatting.Run(Pages, from, to, keep, false)] : [joined];
        }
    }

    /// Lines collapsed into one run, each shown character tied back to its page, raw index and line.
    internal sealed class Formatting
    {
        /// <summary>
        /// These three lists run parallel to _out. Each shown character has its page, raw index and
        /// line, and an inserted space stores -1 in all three.
        /// </summary>
        private readonly List<int> _page = new();
        private readonly List<int> _at = new();
        private readonly List<int> _line = new();
        /// <summary>
        /// Maps a shown index to the raw position of a hyphen that was dropped just before that
        /// index when two lines were joined.
        /// </summary>
        private readonly Dictionary<int, (int Page, int At)> _kinds = new();
        private readonly StringBuilder _out = new();

        public string Text { get; private set; } = "";

        public bool HasKind => _kinds.Count > 0;

        public static Formatting Run
            (IReadOnlyList<string> pages, int from, int to, Func<int, int, bool> keep, bool kind)
        {
            (int Page, int At, int Line, bool Letter)? seam = null;
            // Pending marks that a line has already been written, so the next kept line is
            // separated by one inserted space. Skipped blank and band lines never reset it.
            var pending = false;
            var run = new Formatting();
            for (var p = from; p < to; p++)
            {
                var page = pages[p];
                for (int at = 0, line = 0; at <= page.Length; line++)
                {
                    var end = page.IndexOf('\n', at);
                    var stop = end < 0 ? page.Length : end;
                    var start = at;
                    // The loop ends only once at passes page.Length. A page ending in '\n'
                    // therefore gets one more, empty line, which is skipped, and line numbers
                    // match '\n' counts.
                    at = stop + 1;
                    while (start < stop && Blank(page[start])) start++;                        // what surrounds what is shown
                    while (stop > start && Blank(page[stop - 1])) stop--;
                    if (start == stop || !keep(p, line)) continue;                                // nothing left over, or a band

                    // When joining, a letter-final word split by a hyphen before a line starting
                    // with a letter is fused with no character output. Otherwise the deferred
                    // hyphen is written back, with no space, or a plain space separates the lines.
                    if (seam is { } joined && joined.Letter && kind && char.IsLetter(page[start]))
                        run._kinds[run._out.Length] = (joined.Page, joined.At);
                    else if (seam is { } open)
                        run.Out(pages[open.Page][open.At], open.Page, open.At, open.Line);
                    else if (pending)
                        run.Out(' ', -1, -1, -1);

                    var dash = stop - 1;
                    var before = dash - 1;
                    while (before > start && Mark(page[before])) before--;
                    // A seam needs a hyphen at the very end of a line that holds more than the
                    // hyphen, with no blank right before it. The hyphen is then held back until
                    // the next kept line decides its fate.
                    seam = Dash(page[dash]) && dash > start && !Blank(page[dash - 1])
                        ? (p, dash, line, char.IsLetter(page[before]))
                        : null;
                    for (var i = start; i < (seam is null ? stop : dash); i++) run.Out(page[i], p, i, line);
                    pending = true;
                }
            }
            // A hyphen still held back at the end of the range has no line to join, so it is
            // written out as it stands.
            if (seam is { } last) run.Out(pages[last.Page][last.At], last.Page, last.At, last.Line);
            run.Text = run._out.ToString();
            return run;
        }

        /// Runs of this range's characters, grouped by page, in raw indices of that page.
        public List<SegmentSpans> Segments (IReadOnlyList<string> pages, int start, int end)
        {
            var claimed = new SortedDictionary<int, List<int>>();
            for (var i = start; i < end; i++)
            {
                // The dropped hyphen is claimed only when the joined point lies inside the range,
                // not at its first character. That way "co-\noperate" maps back to one raw span
                // that includes the hyphen.
                if (i > start && _kinds.TryGetValue(i, out var joined)) Claim(joined.Page, joined.At);   // the hyphen dropped at a joined seam
                Claim(_page[i], _at[i]);
            }

            return claimed.Select(kv =>
            {
                var raw = pages[kv.Key];
                var runs = new List<(int Start, int End)>();
                kv.Value.Sort();
                foreach (var at in kv.Value)
                {
                    // Positions separated only by blank raw characters merge into one span. For
                    // example, shown positions 0–1 plus the claimed hyphen at 2 and 4–10 in
                    // "co-\noperate" become the single span (0, 11).
                    var gap = runs.Count > 0 ? runs[^1].End : at;
                    while (gap < at && Blank(raw[gap])) gap++;
                    if (runs.Count > 0 && gap == at) runs[^1] = (runs[^1].Start, at + 1);
                    else runs.Add((at, at + 1));
                }
                return new SegmentSpans(kv.Key, [.. runs.Select(r => new HitSpan(r.Start, r.End - r.Start))]);
            }).ToList();

            void Claim (int page, int at)
            {
                // Inserted separators have no raw position and are skipped.
                if (page < 0) return;
                if (!claimed.TryGetValue(page, out var raws)) claimed[page] = raws = new();
                raws.Add(at);
            }
        }

        /// Up to 40 characters either side, staying on the hit's pages and on the same side of a band.
        public string SnippetAt (HitSpan span, IReadOnlyList<SegmentSpans> segments, Func<int, int, bool> banded)
        {
            var (begin, end) = (span.Start, span.Start + span.Length);
            // Near records whether the hit starts on a band line. The snippet then grows only over
            // characters on the hit's pages with the same band status, plus inserted separators.
            var near = Banded(begin);
            var far = begin;
            while (far > Math.Max(0, begin - 40) && Belongs(far - 1)) far--;
            var close = end;
            while (close < Math.Min(Text.Length, end + 40) && Belongs(close)) close++;
            return Snippet.Around(Text.Substring(far, close - far), begin - far, end - far);

            bool Banded (int i) => _page[i] >= 0 && banded(_page[i], _line[i]);
            bool Belongs (int i) => _page[i] < 0 || (segments.Any(s => s.PageIndex == _page[i]) && Banded(i) == near);
        }

        private void Out(char ch, int page, int at, int line)
        {
            _out.Append(ch); _page.Add(page); _at.Add(at); _line.Add(line);
        }

        /// <summary>
        /// Only these whitespace characters, including no-break space, count as blank for trimming
        /// lines and for bridging gaps between spans.
        /// </summary>
        private static bool Blank(char ch) => ch is '\t' or '\n' or '\u000B' or '\u000C' or '\r' or ' ' or '\u00A0';

        private static bool Mark(char ch)
        {
            var k = char.GetUnicodeCategory(ch);
            return k == UnicodeCategory.NonSpacingMark || k == UnicodeCategory.EnclosingMark;
        }

        /// <summary>
        /// Hyphen-minus, soft hyphen and the Unicode hyphen all count as a line-end hyphen that can
        /// form a seam.
        /// </summary>
        private static bool Dash(char ch) => ch is '-' or '\u00AD' or '\u2010';
    }
}
