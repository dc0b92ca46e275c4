/*
 * Turns parsed comparison data into a markdown report where removed text appears as {-...-} and
 * added text as {+...+}, under a short YAML-style header. Generate picks the inline or
 * side-by-side operation list and builds a RenderContext. Each operation is then routed to move
 * rendering, collapsed-container rendering or standard rendering, which all write into one
 * RenderSink. AiRedlineEntries drains its own output after every operation. The finished body has
 * its line starts escaped. BuildPreamble then counts changes and, for very long bodies, condenses
 * unchanged text lying outside change markers, structural markers and links.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;
using Lornetec.ComparisonData.Converters;
using Lornetec.ComparisonData.Reporting.Model;

namespace Lornetec.ComparisonData.Reporting
{
    /// <summary>
    /// Markdown / change-marker report implementation.
    /// </summary>
    /// <remarks>
    /// All request-scoped conversion state lives on the <see cref="RenderContext"/> built by
    /// <see cref="Generate(ReportComparisonData, AiRedlineOptions)"/>, which makes the generator
    /// safe to use across concurrent requests.
    /// </remarks>
    public static class AiRedlineMarkdownGenerator
    {
        /// <summary>
        /// Joins the header block to the body, leaving one blank line between them.
        /// </summary>
        internal const string HeaderSeparator = "\n\n";
        /// <summary>
        /// Follows the deleted block on the origin side of a move, e.g. "{-abc-}
        /// [&lt;&lt;moved-to&lt;&lt;]".
        /// </summary>
        internal const string MovedToMarker = " [<<moved-to<<]";
        /// <summary>
        /// Precedes the inserted block on the destination side of a move, e.g.
        /// "[&gt;&gt;moved-from&gt;&gt;] {+abc+}".
        /// </summary>
        internal const string MovedFromMarker = "[>>moved-from>>] ";

        // ===================================================================
        // Condensation
        // ===================================================================

        private static readonly Regex MarkerRegex = new Regex(
            @"(?<!(?<!\\)\\(?:\\\\)*)\{([-+])(?:\\[\s\S]|\{\1(?:\\[\s\S]|[^\\])*?\1\}|[^\\])*?\1\}",
            System.Text.RegularExpressions.RegexOptions.Compiled,
            MarkerEscape.MatchTimeout);

        /// <summary>
        /// Both regexes use MarkerEscape.MatchTimeout, so a pathological input raises
        /// RegexMatchTimeoutException, which CondenseIfNeeded catches.
        /// </summary>
        private static readonly Regex StructuralMarkerRegex = new Regex(
            MarkerEscape.StructuralMarkerPattern,
            System.Text.RegularExpressions.RegexOptions.Compiled,
            MarkerEscape.MatchTimeout);

        /// <summary>
        /// Condenses long unchanged text in AI-optimized output when it exceeds the
        /// character limit.
        /// </summary>
        public static string CondenseIfNeeded(string text, int charLimit)
        {
            // Text at or under the limit comes back unchanged, so BuildPreamble's string
            // comparison sees no difference and writes no "condensed" line.
            if (text.Length <= charLimit)
                return text;

            // The timeout can surface while ProtectedParts enumerates regex matches, so the whole
            // condensation sits inside the try.
            try
            {
                return CondenseUnchangedRuns(text);
            }
            catch (RegexMatchTimeoutException)
            {
                // Condensation is cosmetic: on a pathological input fall back to the
                // uncondensed text rather than failing the whole conversion.
                return text;
            }
        }

        /// <summary>
        /// Spans that condensation must never cut into: complete change markers, structural
        /// marker tokens and link spans, merged where they overlap.
        /// </summary>
        private static List<(int Start, int End)> ProtectedParts(string a)
        {
            // Gathers spans from three sources that may overlap: change markers, structural marker
            // tokens and link spans.
            var list = new List<(int, int)>();
            // MarkerRegex matches a whole {-...-} or {+...+} span whose opening brace is not
            // escaped by an odd run of backslashes; escaped characters and one nested span of the
            // same sign are consumed inside it.
            foreach (Match mt in MarkerRegex.Matches(a))
                list.Add((mt.Index, mt.Index + mt.Length));
            foreach (Match mt in StructuralMarkerRegex.Matches(a))
                list.Add((mt.Index, mt.Index + mt.Length));
            list.AddRange(MarkerEscape.LinkSpans(a));
            // Sorting by start, then end, lets the merge below run in a single pass.
            list.Sort((p, q) => p.Item1 != q.Item1 ? p.Item1.CompareTo(q.Item1) : p.Item2.CompareTo(q.Item2));

            var merged = new List<(int, int)>();
            foreach ((int Start, int End) cur in list)
            {
                // Spans that overlap or touch are merged. For example, (10,20) then (20,30)
                // becomes (10,30). A span that falls entirely inside the previous one, such as
                // (15,25) after (10,40), changes nothing.
                if (merged.Count > 0 && cur.Start <= merged[merged.Count - 1].Item2)
                {
                    if (cur.End > merged[merged.Count - 1].Item2)
                        merged[merged.Count - 1] = (merged[merged.Count - 1].Item1, cur.End);
                }
                else
                    merged.Add(cur);
            }
            // The result is ordered and non-overlapping, which CondenseUnchangedRuns needs for its
            // Substring lengths to stay non-negative.
            return merged;
        }

        /// <summary>
        /// Condenses unchanged runs in rendered text by replacing the middle of long
        /// unchanged sections with a placeholder note.
        /// </summary>
        public static string CondenseUnchangedRuns(string text)
        {
            List<(int Start, int End)> protectedParts = ProtectedParts(text);
            // With no protected span at all, the entire text is replaced by one note; a
            // 2,000,000-character text becomes "[... 2000000 characters unchanged ...]".
            if (protectedParts.Count == 0)
                return FormatCharactersUnchanged(text.Length);

            StringBuilder sb = new StringBuilder();
            int pos = 0;

            // The text between pos and the next protected span is unchanged content and may be
            // condensed; the span itself is always copied whole.
            foreach ((int Start, int End) pm in protectedParts)
            {
                string unchanged = text.Substring(pos, pm.Start - pos);
                // A gap over 1000 characters keeps roughly 500 at each end, with cut points
                // adjusted by SnapCut. If SnapCut left them as given, a 5,000-character gap would
                // keep 0–500 and 4500–5000 and report 4000 in the middle.
                if (unchanged.Length > 1000)
                {
                    int condensedCut = MarkerEscape.SnapCut(unchanged, 500);
                    int condensedResume = MarkerEscape.SnapCut(unchanged, unchanged.Length - 500);
                    sb.Append(unchanged.Substring(0, condensedCut));
                    sb.Append("\n");
                    // The reported count is the distance between the two adjusted cuts, so it
                    // matches the characters actually removed.
                    sb.Append(FormatCharactersUnchanged(condensedResume - condensedCut));
                    sb.Append(unchanged.Substring(condensedResume));
                }
                else
                {
                    sb.Append(unchanged);
                }

                sb.Append(text.Substring(pm.Start, pm.End - pm.Start));
                // Advancing past the merged span's end keeps the next gap from repeating protected
                // text.
                pos = pm.End;
            }

            // Text after the last protected span keeps only its head. For example, a
            // 1,200-character tail keeps about 500 characters and reports 700 unchanged, with no
            // resume part.
            string tail = text.Substring(pos);
            if (tail.Length > 500)
            {
                int tailCut = MarkerEscape.SnapCut(tail, 500);
                sb.Append(tail.Substring(0, tailCut));
                sb.Append("\n");
                sb.Append(FormatCharactersUnchanged(tail.Length - tailCut));
            }
            else
            {
                sb.Append(tail);
            }

            return sb.ToString();
        }

        private static string FormatCharactersUnchanged(int count)
        {
            // Formats the count with the invariant culture so the note reads the same under any
            // thread culture.
            return "[... " + count.ToString(CultureInfo.InvariantCulture) + " characters unchanged ...]\n";
        }

        // ===================================================================
        // Operation rendering
        // ===================================================================

        public static string Generate(string idealDataJson, AiRedlineOptions options)
        {
            // Parses the JSON into ReportComparisonData and hands it to the typed overload.
            ReportComparisonData data = ReportComparisonData.Parse(idealDataJson);
            return Generate(data, options);
        }

        /// <summary>
        /// Generates AI-optimized markdown from parsed comparison data.
        /// </summary>
        public static string Generate(ReportComparisonData data, AiRedlineOptions options)
        {
            // Any view type other than SideBySide uses the inline operation list.
            string viewType = options.ViewType == ReportViewType.SideBySide ? "sideBySide" : "inline";
            List<ReportOperation> operations = viewType == "sideBySide"
                ? data.ComparisonOperations.SideBySide
                : data.ComparisonOperations.Inline;

            // The context holds the per-request lookups (token resolution, filters, moves, reading
            // order, comments) that every renderer below reads.
            RenderContext context = RenderContext.Create(data, viewType, operations, options);
            return GenerateCore(operations, context);
        }

        private static string GenerateCore(List<ReportOperation> operations, RenderContext context)
        {
            // Built from the same operation list; it supplies the operations to walk and keeps its
            // own count of changes (TotalChanges).
            AiRedlineEntries entries = AiRedlineEntries.Create(operations, context);
            RenderSink sink = new RenderSink(context);
            int changedOperationCount = RenderBodyOperations(entries, context, sink);

            // Escaping runs once over the finished text, so it covers line starts produced by any
            // renderer, including drained entries.
            string body = MarkerEscape.EscapeLineStarts(sink.ToText());
            // The header total adds operations that rendered as changes to the changes counted by
            // the entries.
            return BuildPreamble(body, changedOperationCount + entries.TotalChanges, context);
        }

        private static int RenderBodyOperations(
            AiRedlineEntries entries,
            RenderContext context,
            RenderSink sink)
        {
            int changedOperationCount = 0;
            // Drain runs after every operation so entries anchored at this point are written next
            // to the operation's output, in document order.
            foreach (ReportOperation op in entries.BodyOperations)
            {
                if (ShouldSkipOperation(op))
                    continue;

                if (HandleOperation(op, context, sink))
                    changedOperationCount++;

                entries.Drain(context, sink);
            }
            // The sink is flushed before the remaining entries are drained, so those entries land
            // after all body output; the second flush writes their own output.
            sink.Flush();
            entries.DrainRemaining(context, sink);
            sink.Flush();
            return changedOperationCount;
        }

        internal static int RenderOperations(IEnumerable<ReportOperation> operations, RenderContext context, RenderSink sink)
        {
            // Same dispatch as RenderBodyOperations but with no entries to drain, returning how
            // many operations rendered as changes.
            int changedOperationCount = 0;
            foreach (ReportOperation op in operations)
            {
                if (ShouldSkipOperation(op))
                    continue;
                if (HandleOperation(op, context, sink))
                    changedOperationCount++;
            }
            sink.Flush();
            return changedOperationCount;
        }

        private static bool ShouldSkipOperation(ReportOperation op)
        {
            // Null operations and these two kinds produce no output and are not counted.
            return op == null
                || op.Kind == "style-replacement"
                || op.Kind == "ignored-region";
        }

        private static bool HandleOperation(
            ReportOperation op,
            RenderContext context,
            RenderSink sink)
        {
            // Filtered operations still render, but without change markers: deletions vanish and
            // insertions or replacements show only their modified text.
            bool isFiltered = context.IsFiltered(op);

            // Move operations always count as changed, even when the move id is unknown and
            // nothing is written.
            if (op.Kind == "move-origin" || op.Kind == "move-destination")
            {
                RenderMoveOperation(op, context, isFiltered, sink);
                return true;
            }

            // Tokens inside a collapsed container are reported by that container.
            ReportToken collapsedContainer =
                CollapsedContainerRenderer.GetCollapsedContainer(op, context);
            // A collapsed container reports the operation on its behalf and always counts it as a
            // change.
            if (collapsedContainer != null)
            {
                CollapsedContainerRenderer.AppendCollapsedContainer(
                    op, collapsedContainer, context, isFiltered, sink);
                return true;
            }

            ReportToken token = GetOperationToken(op, context);
            if (token != null)
            {
                // Advance moves the sink to the token's container and paragraph before any text is
                // written, so the InCell, InLinkText and InToc flags used below reflect this
                // position.
                string paragraphId = context.ParagraphIdOf(token);
                sink.Advance(context.ContainerPath(token, true), paragraphId);
                // The TOC annotation is added only for unfiltered change kinds.
                if (!isFiltered && IsChangeOperation(op.Kind))
                    AnnotateHeadingReflection(sink, context, paragraphId);
            }

            StandardOperationTokens? tokens =
                GetStandardOperationTokens(op, context, sink.InCell, sink.InLinkText, isFiltered);
            // Without a token id there is nothing to render, and the operation is not counted.
            if (tokens == null)
                return false;
            return AppendStandardOperation(op, tokens.Value, context, isFiltered, sink);
        }

        internal static bool IsChangeOperation(string kind)
        {
            // Only these four kinds count as changes; match, inline-sub-match and any other kind
            // do not.
            return kind == "deletion"
                || kind == "insertion"
                || kind == "replacement"
                || kind == "modification";
        }

        /// <summary>
        /// Marks a TOC entry whose rendered line reflects an edit in its target heading, so
        /// the model can tell such lines apart from directly edited TOC content.
        /// </summary>
        private static void AnnotateHeadingReflection(RenderSink sink, RenderContext context, string paragraphId)
        {
            if (sink.InToc && context.ReflectsHeadingEdit(paragraphId))
                sink.Annotate(" [reflects heading edit]");
        }

        /// <summary>
        /// The operation's anchor token (modified side preferred) — the document position
        /// the operation renders at.
        /// </summary>
        private static ReportToken GetOperationToken(ReportOperation op, RenderContext context)
        {
            // The modified side comes first, so replacements anchor at the new position and
            // deletions fall back to the original token.
            return context.Resolve(op.TokenId?.Modified) ?? context.Resolve(op.TokenId?.Original);
        }

        private static string BuildPreamble(string body, int totalChanges, RenderContext context)
        {
            // total_changes starts the list; a title, when present, is inserted ahead of it.
            List<string> lines = new List<string>
            {
                "total_changes: " + totalChanges.ToString(CultureInfo.InvariantCulture)
            };
            // The comment count line is written only when at least one comment holds a change.
            int commentChanges = CommentedChangeCount(context);
            if (commentChanges > 0)
                lines.Add("comment_changes: " + commentChanges.ToString(CultureInfo.InvariantCulture));
            // ScopeLabel is told only whether the scope is "all"; any other scope value gets the
            // same label.
            lines.Add("reported_changes: \"" + AiRedlinePreamble.ScopeLabel(context.Scope == "all") + "\"");
            if (!String.IsNullOrEmpty(context.Title))
                lines.Insert(0, "comparison: \"" + AiRedlinePreamble.EscapeYaml(context.Title) + "\"");

            // Only the body is condensed; the header lines are never shortened. The
            // 1,600,000-character limit is checked against the escaped body.
            string condensed = CondenseIfNeeded(body, 1600000);
            if (condensed != body)
                lines.Add("condensed: true");

            // Header lines are joined by single newlines, then a blank line, then the body.
            return String.Join("\n", lines) + HeaderSeparator + condensed;
        }

        /// <summary>
        /// Number of comments that carry at least one inline change.
        /// </summary>
        private static int CommentedChangeCount(RenderContext context)
        {
            // Each comment counts once, however many changing sub-operations it holds; the break
            // stops at the first one.
            int count = 0;
            foreach (ReportCommentDetails comment in context.Comments)
            {
                foreach (ReportSubOperation sub in comment.SubOperations)
                {
                    if (IsChangeOperation(sub.Kind))
                    {
                        count++;
                        break;
                    }
                }
            }
            return count;
        }

        // ===================================================================
        // Move groups
        // ===================================================================

        private static void RenderMoveOperation(ReportOperation op, RenderContext context, bool isFiltered, RenderSink sink)
        {
            // An operation without a move id, or whose id has no details, renders nothing.
            if (op.MoveId == null || !context.MoveDetailsMap.TryGetValue(op.MoveId, out ReportMoveOperationDetails details))
                return;

            // Each side of a move renders every part that has a token id on that side.
            bool isOriginSide = op.Kind == "move-origin";
            foreach (ReportMovePart part in details.Parts)
            {
                if (!String.IsNullOrEmpty(isOriginSide ? part.TokenId?.Original : part.TokenId?.Modified))
                    RenderMovePart(part, context, isOriginSide, isFiltered, sink);
            }
        }

        /// <summary>
        /// Renders one move part on its own side: the origin side shows it deleted, the
        /// destination side inserted. When the part holds no changed runs, or they render
        /// empty, all of its tokens are rendered as plain content instead.
        /// </summary>
        private static void RenderMovePart(
            ReportMovePart part, RenderContext context, bool isOriginSide, bool isFiltered, RenderSink sink)
        {
            List<MoveRun> plainRuns = null;
            // The plain run list is collected lazily, at most once, and only if a fallback needs
            // it.
            List<MoveRun> PlainRuns() => plainRuns ?? (plainRuns = CollectMoveRuns(part, context, isOriginSide, true));

            // Runs in this mode include unchanged sub-operations flagged false, so a non-empty
            // list can still hold no changed run.
            List<MoveRun> runs = CollectMoveRuns(part, context, isOriginSide, false);
            bool hasChangeRuns = runs.Count > 0;
            // A part that yields no runs is rendered from all of its tokens as plain content;
            // AppendMoveText still wraps the whole block in its side's marker.
            if (!hasChangeRuns)
                runs = PlainRuns();

            if (runs.Count == 0)
                return;

            // The sink is anchored at the first run after reading-order sorting, i.e. where the
            // part begins.
            sink.Advance(context.ContainerPath(runs[0].Token, true), context.ParagraphIdOf(runs[0].Token));
            string text = ConcatenateMoveRuns(runs, context, sink.InCell, isOriginSide, isFiltered);
            // If the changed runs render to nothing, the part is rendered again from its plain
            // runs so the move still shows text.
            if (String.IsNullOrEmpty(text) && hasChangeRuns)
                text = ConcatenateMoveRuns(PlainRuns(), context, sink.InCell, isOriginSide, isFiltered);

            if (!String.IsNullOrEmpty(text))
                AppendMoveText(isOriginSide, text, isFiltered, sink);
        }

        private static void AppendMoveText(bool isOriginSide, string text, bool isFiltered, RenderSink sink)
        {
            // Filtered moves drop the origin side and show the destination side as plain text.
            if (isFiltered)
            {
                if (!isOriginSide)
                    sink.Append(text);
                return;
            }

            if (isOriginSide)
            {
                // When runs were split, the text already holds inner {-...-} segments, so the
                // outer marker adds one level of same-sign nesting, which MarkerRegex accepts as
                // one span.
                sink.Append("{-" + text + "-}");
                sink.Append(MovedToMarker);
                return;
            }

            sink.Append(MovedFromMarker);
            sink.Append("{+" + text + "+}");
        }

        /// <summary>
        /// Collects the move part's tokens on the given side, in reading order. With
        /// <paramref name="plainOnly"/> every token is taken and none is marked changed.
        /// </summary>
        private static List<MoveRun> CollectMoveRuns(
            ReportMovePart part, RenderContext context, bool isOriginSide, bool plainOnly)
        {
            Dictionary<string, int> readingOrder = context.ReadingOrder;
            List<MoveRun> runs = new List<MoveRun>();

            foreach (ReportSubOperation subOp in part.SubOperations)
            {
                ReportTokenId tokenId = subOp.TokenId;
                // Sub-operations without a token id are skipped, and ids that do not resolve to a
                // token add no run.
                if (tokenId == null)
                    continue;

                string id;
                bool changed;
                // MoveRunToken gives no id for a side where the sub-operation has no token, such
                // as an insertion on the origin side.
                if (!plainOnly)
                {
                    (string TokenId, bool Changed) side = MoveRunToken(subOp.Kind, tokenId, isOriginSide);
                    id = side.TokenId;
                    changed = side.Changed;
                }
                else
                {
                    // Plain mode prefers this side's id and falls back to the other side's.
                    id = isOriginSide
                        ? tokenId.Original ?? tokenId.Modified
                        : tokenId.Modified ?? tokenId.Original;
                    changed = false;
                }

                ReportToken token = context.Resolve(id);
                if (token != null)
                    runs.Add(new MoveRun(token, changed));
            }

            // Stable sort by reading order.
            List<(MoveRun Run, int Index)> indexed = new List<(MoveRun Run, int Index)>();
            for (int i = 0; i < runs.Count; i++)
                indexed.Add((runs[i], i));

            indexed.Sort((x, y) =>
            {
                // Tokens missing from the reading order sort as 0; equal orders keep their
                // collection order through the index comparison.
                int xOrder = readingOrder.TryGetValue(x.Run.Token.Id, out int xo) ? xo : 0;
                int yOrder = readingOrder.TryGetValue(y.Run.Token.Id, out int yo) ? yo : 0;
                int cmp = xOrder.CompareTo(yOrder);
                return cmp == 0 ? x.Index.CompareTo(y.Index) : cmp;
            });

            runs.Clear();
            foreach ((MoveRun Run, int Index) entry in indexed)
                runs.Add(entry.Run);
            return runs;
        }

        /// <summary>
        /// The sub-operation's token on the given side, and whether it is a changed run.
        /// </summary>
        private static (string TokenId, bool Changed) MoveRunToken(string kind, ReportTokenId tokenId, bool isOriginSide)
        {
            switch (kind)
            {
                case "deletion":
                    // Deletions exist only on the origin side and insertions only on the
                    // destination side; replacements and modifications supply a token on both.
                    return (isOriginSide ? tokenId.Original : null, true);
                case "insertion":
                    return (isOriginSide ? null : tokenId.Modified, true);
                case "replacement":
                case "modification":
                    return (isOriginSide ? tokenId.Original : tokenId.Modified, true);
                default:
                    // Any other kind is taken as unchanged context, using this side's id first.
                    return (isOriginSide
                        ? tokenId.Original ?? tokenId.Modified
                        : tokenId.Modified ?? tokenId.Original, false);
            }
        }

        /// <summary>
        /// Joins the collected runs into one rendered block. When a part mixes changed and
        /// unchanged runs, the changed ones are wrapped in their side's marker.
        /// </summary>
        private static string ConcatenateMoveRuns(
            List<MoveRun> runs, RenderContext context, bool inCell, bool isOriginSide, bool isFiltered)
        {
            // Segments are split only when unfiltered and when the part mixes changed and
            // unchanged runs; otherwise the whole part renders as one unmarked segment.
            bool split = !isFiltered
                && runs.Exists(run => run.Changed)
                && runs.Exists(run => !run.Changed);

            List<(bool Changed, string Text)> segments = RenderMoveSegments(runs, context, inCell, isOriginSide, split);
            if (split)
            {
                // Dropped empty segments can leave a split with only one kind, such as changed
                // runs rendering empty. The runs are then rendered unsplit so no lone inner marker
                // appears.
                if (!segments.Exists(segment => segment.Changed) || !segments.Exists(segment => !segment.Changed))
                    segments = RenderMoveSegments(runs, context, inCell, isOriginSide, false);
            }

            // Changed segments get the side's own sign, matching the outer marker that
            // AppendMoveText adds later.
            string open = isOriginSide ? "{-" : "{+";
            string close = isOriginSide ? "-}" : "+}";
            StringBuilder sb = new StringBuilder();
            foreach ((bool Changed, string Text) segment in segments)
                MarkerEscape.AppendEmission(sb, segment.Changed ? open + segment.Text + close : segment.Text);
            return sb.ToString();
        }

        private static List<(bool Changed, string Text)> RenderMoveSegments(
            List<MoveRun> runs, RenderContext context, bool inCell, bool isOriginSide, bool split)
        {
            // Unchanged runs render in the matched role; changed runs render as deleted on the
            // origin side and as inserted on the destination side.
            RenderScope matchedScope = new RenderScope(context, inCell, RenderRole.Matched, false);
            RenderScope changedScope = new RenderScope(
                context, inCell, isOriginSide ? RenderRole.Deleted : RenderRole.Inserted, false);

            List<(bool Changed, string Text)> segments = new List<(bool Changed, string Text)>();
            int i = 0;
            while (i < runs.Count)
            {
                // Without a split every run counts as unchanged, so all of them form a single
                // segment.
                bool changed = split && runs[i].Changed;
                StringBuilder sb = new StringBuilder();
                // Consecutive runs with the same flag share one segment; for example, unchanged,
                // changed, changed, unchanged gives three segments.
                while (i < runs.Count && (split && runs[i].Changed) == changed)
                {
                    MarkerEscape.AppendEmission(sb,
                        AiRedlineTokenMarkers.RenderToken(runs[i].Token, changed ? changedScope : matchedScope));
                    i++;
                }
                // Groups that render to no text are left out of the segment list.
                if (sb.Length > 0)
                    segments.Add((changed, sb.ToString()));
            }
            return segments;
        }

        /// <summary>
        /// One token from a move part, paired with whether it belongs to a changed sub-operation.
        /// </summary>
        private readonly struct MoveRun
        {
            public MoveRun(ReportToken token, bool changed)
            {
                Token = token;
                Changed = changed;
            }

            public ReportToken Token { get; }
            public bool Changed { get; }
        }

        // ===================================================================
        // Standard operation rendering (generateOperationContent)
        // ===================================================================

        internal readonly struct StandardOperationTokens
        {
            public StandardOperationTokens(
                ReportToken origToken,
                string origText,
                ReportToken modToken,
                string modText)
            {
                OrigToken = origToken;
                OrigText = origText;
                ModToken = modToken;
                ModText = modText;
            }

            public ReportToken OrigToken { get; }
            public string OrigText { get; }
            public ReportToken ModToken { get; }
            public string ModText { get; }
        }

        /// <summary>
        /// Renders both sides of an operation in one pass; a side whose id does not resolve has a
        /// null token and null text.
        /// </summary>
        internal static StandardOperationTokens? GetStandardOperationTokens(
            IOperationLike op,
            RenderContext context,
            bool inCell,
            bool inLinkText,
            bool isFiltered)
        {
            ReportTokenId tokenId = op.TokenId;
            // With no token id the caller gets null and the operation renders nothing.
            if (tokenId == null)
                return null;

            ReportToken origToken = context.Resolve(tokenId.Original);
            ReportToken modToken = context.Resolve(tokenId.Modified);
            string origText = origToken != null
                ? AiRedlineTokenMarkers.RenderToken(
                    origToken,
                    new RenderScope(context, inCell, RenderRoleFor(op.Kind, isFiltered, true), inLinkText))
                : null;
            string modText = modToken != null
                ? AiRedlineTokenMarkers.RenderToken(
                    modToken,
                    new RenderScope(context, inCell, RenderRoleFor(op.Kind, isFiltered, false), inLinkText))
                : null;
            return new StandardOperationTokens(origToken, origText, modToken, modText);
        }

        private static RenderRole RenderRoleFor(string kind, bool isFiltered, bool isOriginalSide)
        {
            // Filtered operations render both sides in the matched role, so nothing is styled as
            // deleted or inserted.
            if (isFiltered)
                return RenderRole.Matched;

            switch (kind)
            {
                case "deletion":
                    return RenderRole.Deleted;
                case "insertion":
                    return RenderRole.Inserted;
                case "replacement":
                case "modification":
                    return isOriginalSide ? RenderRole.Deleted : RenderRole.Inserted;
                default:
                    return RenderRole.Matched;
            }
        }

        internal static bool AppendStandardOperation(
            IOperationLike op,
            StandardOperationTokens tokens,
            RenderContext context,
            bool isFiltered,
            RenderSink sink)
        {
            string origText = tokens.OrigText;
            string modText = tokens.ModText;

            switch (op.Kind)
            {
                // Both match kinds leave the switch and write plain text below without counting as
                // a change.
                case "match":
                    break;

                case "inline-sub-match":
                    break;

                case "deletion":
                    AppendDeletion(origText, isFiltered, sink);
                    return true;

                case "insertion":
                    AppendInsertion(modText, isFiltered, sink);
                    return true;

                case "replacement":
                case "modification":
                    AppendReplacement(tokens, context, isFiltered, sink);
                    return true;

                // Unknown kinds write nothing and are not counted.
                default:
                    return false;
            }

            // Unchanged content prefers the modified rendering and falls back to the original, or
            // writes nothing.
            sink.Append(modText ?? origText ?? string.Empty);
            return false;
        }

        private static void AppendDeletion(string origText, bool isFiltered, RenderSink sink)
        {
            // A filtered deletion writes nothing, consistent with filtered output showing only
            // modified text.
            if (!isFiltered && !String.IsNullOrEmpty(origText))
                sink.Append("{-" + origText + "-}");
        }

        private static void AppendInsertion(string modText, bool isFiltered, RenderSink sink)
        {
            if (String.IsNullOrEmpty(modText))
                return;

            // An empty insertion writes nothing, marked or not.
            sink.Append(isFiltered ? modText : "{+" + modText + "+}");
        }

        private static void AppendReplacement(StandardOperationTokens tokens, RenderContext context, bool isFiltered, RenderSink sink)
        {
            // A filtered replacement shows only the new text, with no markers.
            if (isFiltered)
            {
                if (!String.IsNullOrEmpty(tokens.ModText))
                    sink.Append(tokens.ModText);
                return;
            }

            // Precedence is inline-frame rebinding, then image-to-image folding, then separate
            // deletion and insertion markers.
            if (AppendInlineFrameRebind(tokens, context, sink))
                return;

            string imageReplace = ImageReplacementMarkdown(tokens.OrigToken, tokens.ModToken, sink.InCell);
            if (imageReplace != null)
            {
                sink.Append(imageReplace);
                return;
            }

            // A side that has a token but no rendered text falls back to inline picture markdown;
            // for other token kinds this yields null and the side is skipped.
            string origText = tokens.OrigText ?? InlinePictureMarkdown(tokens.OrigToken, context, sink.InCell);
            string modText = tokens.ModText ?? InlinePictureMarkdown(tokens.ModToken, context, sink.InCell);

            if (!String.IsNullOrEmpty(origText))
                sink.Append("{-" + origText + "-}");
            if (!String.IsNullOrEmpty(modText))
                sink.Append("{+" + modText + "+}");
        }

        private static bool AppendInlineFrameRebind(
            StandardOperationTokens tokens,
            RenderContext context,
            RenderSink sink)
        {
            ReportToken origToken = tokens.OrigToken;
            ReportToken modToken = tokens.ModToken;
            ReportToken frameToken = modToken ?? origToken;
            // Rebinding applies only inside an inline frame whose frame token is a frame
            // container, and not when one side is a hyperlink and the other is not.
            if (frameToken == null
                || !sink.InInlineFrame
                || !AiRedlineTokenMarkers.IsInlineFrameContainer(frameToken)
                || (origToken != null
                    && modToken != null
                    && AiRedlineTokenMarkers.IsHyperlink(origToken) != AiRedlineTokenMarkers.IsHyperlink(modToken)))
                return false;

            // Hyperlink frames rebind the link target, passing the broken-link note; other frames
            // rebind the field opening.
            if (AiRedlineTokenMarkers.IsHyperlink(frameToken))
            {
                return sink.RebindLinkTarget(
                    StrikeRebindRendering(
                        DisplayTarget(origToken, sink.InCell),
                        DisplayTarget(modToken, sink.InCell)),
                    AiRedlineTokenMarkers.BrokenNote(frameToken, context));
            }

            return sink.RebindFieldOpen(StrikeRebindRendering(
                FieldOpenSpec(origToken, context, sink.InCell),
                FieldOpenSpec(modToken, context, sink.InCell)));
        }

        private static string DisplayTarget(ReportToken token, bool inCell)
        {
            return token == null ? null : AiRedlineTokenMarkers.LinkTarget(token, inCell);
        }

        private static string FieldOpenSpec(ReportToken token, RenderContext context, bool inCell)
        {
            return token == null ? null : AiRedlineTokenMarkers.FieldOpen(token, context, inCell);
        }

        private static string InlinePictureMarkdown(ReportToken token, RenderContext context, bool inCell)
        {
            // Returns null for anything other than an inline frame container, so AppendReplacement
            // then skips that side.
            if (token == null || !AiRedlineTokenMarkers.IsInlineFrameContainer(token))
                return null;

            if (AiRedlineTokenMarkers.IsHyperlink(token))
            {
                return AiRedlineTokenMarkers.MarkdownLink(
                    string.Empty,
                    AiRedlineTokenMarkers.LinkTarget(token, inCell),
                    AiRedlineTokenMarkers.BrokenNote(token, context));
            }

            // A non-link frame renders as its field opening followed by a closing "[/field]".
            return AiRedlineTokenMarkers.FieldOpen(token, context, inCell) + " [/field]";
        }

        private static string StrikeRebindRendering(string origRendering, string modRendering)
        {
            // For example, ("a","b") gives "{-a-}{+b+}", equal sides give just "b", a missing
            // original gives "{+b+}" and two nulls give an empty string.
            if (origRendering == null)
                return modRendering == null ? string.Empty : "{+" + modRendering + "+}";
            if (modRendering == null)
                return "{-" + origRendering + "-}";
            return origRendering == modRendering
                ? modRendering
                : "{-" + origRendering + "-}{+" + modRendering + "+}";
        }

        /// <summary>
        /// An image replaced by an image folds into one bracket; a changed alt text keeps
        /// the {-/+} markers inside it.
        /// </summary>
        private static string ImageReplacementMarkdown(ReportToken orig, ReportToken mod, bool inCell)
        {
            // Folding applies only when both sides are image tokens; anything else returns null
            // and falls through.
            if (orig == null || mod == null || orig.Kind != "image" || mod.Kind != "image")
                return null;
            return BoundImageReplacement(
                AiRedlineTokenMarkers.AltTextPayload(orig, inCell),
                AiRedlineTokenMarkers.AltTextPayload(mod, inCell));
        }

        private static string BoundImageReplacement(string origAlt, string modAlt)
        {
            // Equal alt texts, including both null, give the plain note. For example, "cat" and
            // "dog" give "[image replaced: {-cat-}{+dog+}]", and a null original gives "[image
            // replaced: {+dog+}]".
            if (origAlt == modAlt)
                return "[image replaced]";
            string inner = (origAlt == null ? string.Empty : "{-" + origAlt + "-}")
                + (modAlt == null ? string.Empty : "{+" + modAlt + "+}");
            return "[image replaced: " + inner + "]";
        }
    }
}
