/*
 * Orders the files of a document oldest first and turns that order into a compare-grid layout,
 * with the older file on the left and the newer on the right. Plan builds a fresh Planner from the
 * current rows and the incoming files. The Planner gathers every placed and incoming file as a
 * candidate, groups them with DocumentGrouping, and orders each group through Order, which wraps
 * GroupOrderer and may weaken or decline its result. It then turns consecutive pairs into
 * placements and writes them into a working copy of the rows. OrderFlat uses the same grouping and
 * Order to return a flat sequence instead of a grid. PrepareAsync can be awaited beforehand so
 * that a background metadata provider is ready.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Lornetec.Dms.InputFile;

namespace Lornetec.CompareTool.Services.VersionOrdering
{
    /// <summary>
    /// Orders the files of one document by version and pairs them, older and newer, into compare grid rows.
    /// </summary>
    public sealed partial class VersionOrderingMatcher : IVersionOrdering
    {
        /// <summary>
        /// Invoked on every read of IsEnabled. Plan reads it once and hands the value to the
        /// Planner, so one plan keeps one setting throughout.
        /// </summary>
        private readonly Func<bool> _isEnabled;
        private readonly IDocumentMetadataProvider _metadata;

        public VersionOrderingMatcher(
            Func<bool> isEnabled,
            IDocumentMetadataProvider? metadata = null)
        {
            _isEnabled = isEnabled;
            // With no provider given, the shared NoDocumentMetadataProvider instance stands in, so
            // _metadata is never null when passed to Order.
            _metadata = metadata ?? NoDocumentMetadataProvider.Instance;
        }

        /// <summary>
        /// Re-read on every decision, so the setting takes effect without a restart.
        /// </summary>
        public bool IsEnabled => _isEnabled();

        public MatchPlan Plan(
            IReadOnlyList<GridRow> grid,
            IReadOnlyList<IInputFile> incoming,
            MatchLicence licence,
            GridColumn? incomingColumn = default)
        {
            ArgumentNullException.ThrowIfNull(grid);
            ArgumentNullException.ThrowIfNull(incoming);

            // Each call gets a new Planner, so no placement state carries over from one plan to
            // the next.
            var planner = new Planner(grid, incoming, licence, IsEnabled, _metadata, incomingColumn);
            return planner.Plan();
        }

        /// <summary>
        /// Lets a background metadata provider get ready for the given files before they are ordered.
        /// Completes at once when ordering is off or the provider has no need to wait.
        /// </summary>
        public Task PrepareAsync(IReadOnlyList<IInputFile> files, TimeSpan timeout)
        {
            // Only a BackgroundDocumentMetadataProvider is awaited. Any other provider, or
            // ordering switched off, yields an already completed task, so callers can always await
            // the result.
            return !IsEnabled || _metadata is not BackgroundDocumentMetadataProvider background
                ? Task.CompletedTask
                : background.WhenReadyAsync(files, timeout);
        }

        public bool IsSingleDmsDocument(IReadOnlyList<IInputFile> files)
        {
            ArgumentNullException.ThrowIfNull(files);
            // An empty list, or any file that is not an IDmsInputFile with a non-empty DocumentId,
            // answers false before any grouping is done.
            if (files.Count == 0 || !files.All(f => f is IDmsInputFile { DocumentId.Length: > 0 }))
            {
                return false;
            }

            // Sharing a DocumentId is not enough by itself: the answer is true only when grouping
            // forms exactly one group and that group's evidence is DmsDocument.
            var groups = DocumentGrouping.Group(files);
            return groups.Count == 1 && groups[0].Evidence == IdentityEvidence.DmsDocument;
        }

        /// <summary>
        /// Order the given files oldest first, each document within itself; distinct documents
        /// keep the order in which they were given.
        /// </summary>
        public FlatOrdering OrderFlat(IReadOnlyList<IInputFile> files)
        {
            ArgumentNullException.ThrowIfNull(files);
            // A single file or an empty list comes back unchanged, with Declined confidence and no
            // pair.
            if (!IsEnabled || files.Count < 2)
            {
                // Off, or a set of one: nothing to order
                return new FlatOrdering(files, OrderConfidence.Declined, WasReordered: false,
                    Reason: IsEnabled ? "Not enough files to order" : "Automatic version ordering is off",
                    Pair: null);
            }

            // Each group is ordered on its own. Groups are then laid out by the earliest input
            // position of any of their files. For input [A2, B1, A1], where A1 and A2 form one
            // document, the result is A1, A2, B1.
            var groups = DocumentGrouping.Group(files);
            var ordered = groups.ToDictionary(
                g => g,
                g => VersionOrderingMatcher.Order(g, _metadata));

            // First position of each file in the order given
            var rest = files.Select((f, index) => (f, index))
                .GroupBy(x => x.f, InputFileIdentity.Instance)
                .ToDictionary(g => g.Key, g => g.First().index, InputFileIdentity.Instance);

            // Distinct documents in the order they were given, each ordered within itself
            var sequence = groups.OrderBy(g => g.Files.Min(f => rest.GetValueOrDefault(f, int.MaxValue)))
                .SelectMany(g => ordered[g].Ordered)
                .ToList();

            // Overall confidence is the highest across groups by the enum's numeric order, so one
            // Weak group and one Declined group give Weak. No groups at all give Declined.
            var confidence = ordered.Values.Select(o => o.Confidence).DefaultIfEmpty(OrderConfidence.Declined).Max();
            // Single-file groups add no reason. When every group is a singleton, the fallback
            // message is used.
            var reasons = groups.Where(g => !g.IsSingleton).Select(
                g => $"{g.Files.Count} files matched by {g.Evidence}, {ordered[g].Reason}").ToList();
            var reason = reasons.Count == 0 ? "No two files were confidently the same document" : string.Join("; ", reasons);

            // A confident older/newer pair is offered only for exactly two files forming one group
            // whose ordering was not declined. The first in the sequence is the older.
            OlderNewer? confident = files.Count == 2 && groups.Count == 1 && confidence != OrderConfidence.Declined
                ? new OlderNewer(sequence[0], sequence[1])
                : null;
            // WasReordered is true when the output differs from the input order, comparing files
            // by InputFileIdentity.
            return new FlatOrdering(sequence, confidence, !sequence.SequenceEqual(files, InputFileIdentity.Instance),
                reason, confident);
        }

        /// <summary>
        /// Order one group of files that identify as a document, oldest first.
        /// </summary>
        internal static GroupOrdering Order(DocumentGroup group, IDocumentMetadataProvider metadata)
        {
            // GroupOrderer's result is checked against three rules in turn. Only the first two can
            // replace it, and the third can only lower its confidence.
            var ordered = GroupOrderer.Order(group.Files, metadata);
            // This applies to groups matched only by a firm's document number, when GroupOrderer
            // declined, decided by absence, or decided by a rule named with the "doc-" prefix. A
            // group of at most three holding a markup and its original becomes Strong, original
            // then markup, then the rest in their given order. For files [X, M, O] the result is
            // [O, M, X]. Anything else is declined with the files left in given order.
            if (group.Evidence == IdentityEvidence.DocumentNumber
                && (ordered.Confidence == OrderConfidence.Declined || ordered.ByAbsence
                    || ordered.DecidedBy?.StartsWith("doc-", StringComparison.Ordinal) == true))
            {
                // A firm's document number alone can't order versions: only a markup and its
                // original can, and only in a small group.
                return group.Files.Count <= 3
                    && DocumentGrouping.MarkupAndItsOriginal(group.Files) is (var markup, var original)
                        ? new GroupOrdering([original, markup, .. group.Files.Where(
                                f => !ReferenceEquals(f, original) && !ReferenceEquals(f, markup))],
                            OrderConfidence.Strong, DecidedBy: "markup",
                            Reason: "a firm's markup is the newer turn")
                        : new GroupOrdering(group.Files, OrderConfidence.Declined, DecidedBy: null,
                            Reason: "a firm number orders only a markup");
            }

            // When only some files carry a DMS number, a tag version alone can't place its file
            // after the numbered ones.
            var numbered = group.Files.Count(f => DocumentGrouping.DmsNumberOf(f) != null);
            // This applies when some files have a DMS number and others lack one. The group is
            // declined if the order came from absence, or if it came from "version" and any file
            // after the leading run of numbered files is tag-only. For example, [N1, T], where T
            // carries only a tag version, is declined. SkipWhile skips only the leading run.
            if (numbered > 0 && numbered < group.Files.Count
                && (ordered.ByAbsence || (ordered.DecidedBy == "version"
                    && ordered.Ordered.SkipWhile(f => DocumentGrouping.DmsNumberOf(f) != null).Any(IsTagOnly))))
            {
                return new GroupOrdering(group.Files, OrderConfidence.Declined, DecidedBy: null,
                    Reason: "an iManage tag's version can't order its file newer");
            }

            // Strong drops to Weak here. Weak and Declined pass through unchanged, and the Strong
            // "markup" result above has already returned, so it keeps Strong.
            if (group.Evidence is (IdentityEvidence.DmsDocument or IdentityEvidence.DocumentNumber)
                && ordered.Confidence == OrderConfidence.Strong)
            {
                // These files were matched by identity, which says they are one document but
                // not in which order, so the ordering counts only as weak.
                ordered = ordered with { Confidence = OrderConfidence.Weak };
            }

            // The files in Ordered are always members of the group, which the Planner's dequeue by
            // file relies on.
            return ordered;
        }

        /// <summary>
        /// Drops later copies of a file already seen, by DMS address or by path; the first copy
        /// wins. Two copies at one address are one file.
        /// </summary>
        internal static List<IInputFile> WithoutRepeats(IEnumerable<IInputFile> files)
        {
            // The key comparison ignores case, so paths differing only in letter case count as one
            // file. Files with neither a DMS address nor a path have no key and are always kept.
            var seenDms = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            return files.Where(f => DmsAddress(f) is not { } key || seenDms.Add(key)).ToList();
        }

        /// <summary>
        /// A DMS key is used only when DocumentId and Version are both non-empty and the resource
        /// path is not a rooted local path. Otherwise the resource path is the key, and an empty
        /// path gives null. Scope, id and version are joined with a control-character separator, so
        /// neighbouring parts cannot run together.
        /// </summary>
        private static string? DmsAddress(IInputFile file) =>
            file is IDmsInputFile { DocumentId.Length: > 0 } dms
                && !string.IsNullOrEmpty(dms.Version)
                && !IsLocalPath(file.ResourcePath)
                    ? $"dms\x1f{dms.DocumentScope}\x1f{dms.DocumentId}\x1f{dms.Version}"
                    : string.IsNullOrEmpty(file.ResourcePath) ? null : file.ResourcePath;

        /// <summary>
        /// Null or empty counts as not local. A rooted path, such as a drive path or one starting
        /// with a separator, counts as local.
        /// </summary>
        private static bool IsLocalPath(string? p) => !string.IsNullOrEmpty(p) && Path.IsPathRooted(p);

        /// <summary>
        /// Whether two loose files dropped on an empty grid may be paired into one row.
        /// </summary>
        private static bool CanPairLeftovers(IReadOnlyList<IInputFile> files)
        {
            // DMS files naming more than one distinct scope and id are never paired.
            if (files.OfType<IDmsInputFile>().Where(f => !string.IsNullOrEmpty(f.DocumentId))
                    .Select(f => (f.DocumentScope, f.DocumentId)).Distinct().Count() > 1)
            {
                return false;
            }
            // This also declines when exactly one file carries a DMS number and every file carries
            // a version or tag-version token.
            if (files.Count(f => DocumentGrouping.DmsNumberOf(f) != null) == 1
                && files.All(f => HasToken(f, TokenType.Version, TokenType.VersionFinal, TokenType.DmsTagVersion)))
            {
                return false;
            }

            var groups = DocumentGrouping.Group(files);
            // One group whose evidence is NameBeforeVersion or stronger, by enum order, allows the
            // pair.
            if (groups is { Count: 1 } && groups[0] is { Evidence: >= IdentityEvidence.NameBeforeVersion })
            {
                return true;
            }
            // Otherwise the pair is allowed unless every file carries some version-like token,
            // meaning the Version through Revision range or a tag version. Two files with no such
            // tokens can be paired, while two unrelated versioned files cannot.
            return !files.All(f => DocumentGrouping.Lex(f).Any(
                t => t.Type is >= TokenType.Version and <= TokenType.Revision or TokenType.DmsTagVersion));
        }

        private static bool IsTagOnly(IInputFile file) =>
            HasToken(file, TokenType.DmsTagVersion) && !HasToken(file, TokenType.Version, TokenType.VersionFinal);

        /// <summary>
        /// The file is lexed again on every call, and any one of the given token types is enough.
        /// </summary>
        private static bool HasToken(IInputFile file, params TokenType[] types) =>
            DocumentGrouping.Lex(file).Any(t => types.Contains(t.Type));

        private sealed partial class Planner
        {
            /// <summary>
            /// The rows as they were before planning. They are used to find complete pairs and
            /// anchor slots, and as the baseline for the arrangement diff.
            /// </summary>
            private readonly IReadOnlyList<GridRow> _grid;
            /// <summary>
            /// The working copy that SetSlot rewrites and FirstEmptyRow may extend. The plan
            /// returns it.
            /// </summary>
            private readonly List<GridRow> _rows;
            /// <summary>
            /// One entry per occurrence of a file. Placed files come first, row by row with left
            /// before right, then the incoming files.
            /// </summary>
            private readonly List<Candidate> _candidates = new List<Candidate>();
            private readonly MatchLicence _licence;
            private readonly bool _enabled;
            private readonly IDocumentMetadataProvider _metadata;
            private readonly GridColumn? _incomingColumn;
            /// <summary>
            /// The number of incoming files dropped as repeats, appended to the plan's reason.
            /// </summary>
            private readonly int _repeatsIgnored;

            public Planner(
                IReadOnlyList<GridRow> grid,
                IReadOnlyList<IInputFile> incoming,
                MatchLicence licence,
                bool enabled,
                IDocumentMetadataProvider metadata,
                GridColumn? incomingColumn)
            {
                _grid = grid;
                _rows = grid.ToList();
                _licence = licence;
                _enabled = enabled;
                _metadata = metadata;
                _incomingColumn = incomingColumn;

                for (var row = 0; row < grid.Count; row++)
                {
                    AddPlaced(grid[row].Left, row, left: true);
                    AddPlaced(grid[row].Right, row, left: false);
                }

                // Repeats are dropped only when ordering is on. When it is off, every incoming
                // file becomes a candidate.
                var files = enabled ? WithoutRepeats(incoming) : incoming.ToList();
                _repeatsIgnored = incoming.Count - files.Count;
                foreach (var file in files)
                {
                    // Incoming candidates have no row. They count as left unless the drop targeted
                    // the right column.
                    _candidates.Add(new Candidate(
                        new GridSlot(file, false, incomingColumn.HasValue),
                        null,
                        incomingColumn != GridColumn.Right));
                }
            }

            private void AddPlaced(GridSlot slot, int row, bool left)
            {
                // Empty slots produce no candidate.
                if (slot.File != null)
                {
                    _candidates.Add(new Candidate(slot, row, left));
                }
            }

            public MatchPlan Plan()
            {
                var placements = new List<Placement>();
                var confidence = OrderConfidence.Declined;
                var reasons = new List<string>();

                if (_enabled)
                {
                    // Under FullReorder every candidate may move. Otherwise files in rows that
                    // already hold a complete pair are left out of grouping entirely.
                    var movable = _candidates.Where(
                        f => _licence == MatchLicence.FullReorder || !f.Row.HasValue || !_grid[f.Row.Value].IsCompletePair).ToList();
                    // A file may occur more than once, for example placed and also dropped again.
                    // Each time it appears in an ordering, the next occurrence is dequeued in
                    // candidate order.
                    var queues = movable.GroupBy(f => f.File, InputFileIdentity.Instance)
                        .ToDictionary(g => g.Key, g => new Queue<Candidate>(g), InputFileIdentity.Instance);

                    foreach (var group in DocumentGrouping.Group(movable.Select(f => f.File).ToList()))
                    {
                        var ordering = Order(group, _metadata);
                        var sequence = ordering.Ordered.Select(f => queues[f].Dequeue()).ToList();
                        // Column evidence can rescue only a declined ordering. When it does, the
                        // result counts as Weak and is marked "columns".
                        var byColumns = OrderByColumns(sequence, group.Evidence, ordering);
                        if (byColumns != null)
                        {
                            sequence = byColumns;
                            ordering = ordering with { Confidence = OrderConfidence.Weak, DecidedBy = "columns" };
                        }

                        if (ordering.Confidence == OrderConfidence.Declined)
                        {
                            continue;
                        }

                        // Files pair as (0,1), (2,3) and so on. With five files, two pairs are
                        // made and the fifth is left unpaired.
                        for (var i = 0; i + 1 < sequence.Count; i += 2)
                        {
                            var older = sequence[i];
                            var newer = sequence[i + 1];
                            if (!FitsColumn(older, true, group.Evidence, ordering)
                                || !FitsColumn(newer, false, group.Evidence, ordering))
                            {
                                continue;
                            }

                            var olderPinned = IsPinned(older);
                            var newerPinned = IsPinned(newer);
                            // When both files are pinned, neither can move, so the pair is
                            // skipped.
                            if (olderPinned && newerPinned)
                            {
                                continue;
                            }

                            // A pair containing one pinned file stays in that file's row. It is
                            // skipped when the opposite slot there is already occupied. No slot
                            // has been rewritten at this point, so occupancy is still that of the
                            // original grid.
                            var anchor = olderPinned ? older : newerPinned ? newer : null;
                            if (anchor?.Row is { } anchorRow
                                && (anchor.Left ? _rows[anchorRow].Right : _rows[anchorRow].Left).IsOccupied)
                            {
                                continue;
                            }

                            placements.Add(new Placement(older, newer, anchor));
                            // The plan's confidence is the highest of its placements.
                            confidence = (OrderConfidence)Math.Max((int)confidence, (int)ordering.Confidence);
                            reasons.Add($"{group.Evidence}/{ordering.DecidedBy}");
                        }
                    }
                }

                if (_enabled && _licence == MatchLicence.FullReorder)
                {
                    // Only FullReorder lets the sort rules pair candidates that grouping left
                    // unplaced.
                    confidence = PairLeftovers(placements, confidence, reasons);
                }

                // Every moved file is cleared from its old slot before any placement is written.
                // Rows vacated this way can then be reused by FirstEmptyRow. Anchors stay, since
                // their pair is written back into their own row.
                foreach (var placement in placements)
                {
                    foreach (var candidate in new[] { placement.Older, placement.Newer })
                    {
                        if (candidate != placement.Anchor && candidate.Row is { } row)
                        {
                            SetSlot(row, candidate.Left, GridSlot.Empty);
                        }
                    }
                }

                var placed = new HashSet<Candidate>();
                foreach (var placement in placements)
                {
                    // An anchored placement reuses the anchor's row. Any other placement takes the
                    // first row with both sides empty, appending a new row when none is left.
                    var row = placement.Anchor?.Row ?? FirstEmptyRow();
                    SetSlot(row, true, placement.Older.Slot);
                    SetSlot(row, false, placement.Newer.Slot);
                    placed.Add(placement.Older);
                    placed.Add(placement.Newer);
                }

                // Only incoming files are left over. Placed files that did not move simply stay
                // where they were.
                var leftover = _candidates.Where(f => !f.Row.HasValue && !placed.Contains(f)).ToList();
                // A special case applies when nothing was placed, exactly two files were dropped
                // with no column onto an all-empty grid, and they look like versions of one
                // document. The two then share one row, left then right in input order.
                if (_enabled && placements.Count == 0 && leftover.Count == 2 && !_incomingColumn.HasValue
                    && _grid.All(r => r.IsEmpty)
                    && CanPairLeftovers(leftover.Select(f => f.File).ToList()))
                {
                    var row = FirstEmptyRow();
                    SetSlot(row, true, leftover[0].Slot);
                    SetSlot(row, false, leftover[1].Slot);
                }
                else
                {
                    foreach (var candidate in leftover)
                    {
                        // Each remaining file takes a row of its own, in its own column, because
                        // FirstEmptyRow looks for a row with both sides empty.
                        SetSlot(FirstEmptyRow(), candidate.Left, candidate.Slot);
                    }
                }

                // The two counts come from comparing the original rows with the final ones.
                var (first, second) = GridArrangementDiff.Count(_grid, _rows);
                var reason = reasons.Count == 0
                    ? "No group could be ordered confidently"
                    : "Paired by " + string.Join(", ", reasons.Distinct());
                if (_repeatsIgnored > 0)
                {
                    reason += $"; ignored {_repeatsIgnored} repeated file(s)";
                }

                return new MatchPlan(_rows, first, second, placements.Count, confidence, reason);
            }

            private OrderConfidence PairLeftovers(List<Placement> placements, OrderConfidence confidence, List<string> reasons)
            {
                // Only files with a single remaining candidate are loose. A file still occurring
                // twice is never handed to the sort rules.
                var used = placements.SelectMany(p => new[] { p.Older, p.Newer }).ToHashSet();
                var loose = _candidates.Where(f => !used.Contains(f))
                    .GroupBy(f => f.File, InputFileIdentity.Instance)
                    .Where(g => g.Count() == 1)
                    .ToDictionary(g => g.Key, g => g.Single(), InputFileIdentity.Instance);

                // SortRules proposes pairs from the loose files and their columns, naming the rule
                // that matched.
                foreach (var (first, second, rule) in SortRules.Pairs([.. loose.Keys], f => loose[f].Left))
                {
                    var (older, newer, pairConfidence) = Orient(loose[first], loose[second]);
                    // A pair already sitting older-left and newer-right in one row is already
                    // arranged, so it is not placed again.
                    if (older.Row is { } row && newer.Row == row && older.Left && !newer.Left)
                    {
                        continue;
                    }

                    placements.Add(new Placement(older, newer, null));
                    confidence = (OrderConfidence)Math.Max((int)confidence, (int)pairConfidence);
                    reasons.Add("Sort/" + rule);
                }

                return confidence;
            }

            private (Candidate Older, Candidate Newer, OrderConfidence Confidence) Orient(Candidate a, Candidate b)
            {
                // The two files are ordered as an ad hoc group. The evidence is the group's own
                // when grouping joins them, and the default otherwise.
                IInputFile[] files = [a.File, b.File];
                var groups = DocumentGrouping.Group(files);
                var evidence = groups is { Count: 1 } ? groups[0].Evidence : default;
                var ordering = Order(new DocumentGroup(evidence, files), _metadata);
                var constrained = IsConstrained(a.Slot) || IsConstrained(b.Slot);

                // A Strong ordering that did not come from the markup rule decides even for locked
                // or column-bound slots.
                if (ordering.Confidence == OrderConfidence.Strong && ordering.DecidedBy != "markup")
                {
                    return ReferenceEquals(ordering.Ordered[0], a.File)
                        ? (a, b, ordering.Confidence)
                        : (b, a, ordering.Confidence);
                }

                // With neither slot constrained, any ordering that was not declined decides,
                // including the markup rule.
                if (!constrained && ordering.Confidence != OrderConfidence.Declined)
                {
                    return ReferenceEquals(ordering.Ordered[0], a.File)
                        ? (a, b, ordering.Confidence)
                        : (b, a, ordering.Confidence);
                }

                // Among unconstrained files, when exactly one is a firm markup, the markup is
                // taken as newer.
                if (!constrained && DocumentGrouping.IsFirmMarkup(a.File) != DocumentGrouping.IsFirmMarkup(b.File))
                {
                    return DocumentGrouping.IsFirmMarkup(a.File)
                        ? (b, a, OrderConfidence.Weak)
                        : (a, b, OrderConfidence.Weak);
                }

                // Otherwise the positions decide. A single constrained file's column decides: a
                // constrained left file goes first, and a constrained left b puts a second.
                // Failing that, a left file goes before a right one. When both share a column, the
                // lower row goes first, incoming files count as last, and ties favour a. For
                // example, a at row 3 and b incoming gives a first.
                var aFirst = IsConstrained(a.Slot) != IsConstrained(b.Slot)
                    ? (IsConstrained(a.Slot) ? a.Left : !b.Left)
                    : a.Left != b.Left
                        ? a.Left
                        : a.Row.GetValueOrDefault(int.MaxValue) <= b.Row.GetValueOrDefault(int.MaxValue);
                return aFirst ? (a, b, OrderConfidence.Weak) : (b, a, OrderConfidence.Weak);
            }

            /// <summary>
            /// When the evidence could not order a group, the columns its files already sit in (or
            /// were dropped on) decide: left files are the older ones, matched to right files row by
            /// row. Null when the ordering stands, or when the columns do not give whole pairs.
            /// </summary>
            private static List<Candidate>? OrderByColumns(List<Candidate> sequence, IdentityEvidence evidence, GroupOrdering ordering)
            {
                // Column evidence is used only for a declined group that has some identity
                // evidence, and only when every file is already placed or was dropped on a column.
                if (ordering.Confidence != OrderConfidence.Declined || evidence == IdentityEvidence.None
                    || !sequence.All(c => c.Row.HasValue || c.Slot.IsColumnConstrained))
                {
                    return null;
                }
                // Incoming files have no row and sort after placed ones.
                var lefts = sequence.Where(c => c.Left).OrderBy(c => c.Row ?? int.MaxValue).ToList();
                var rights = sequence.Where(c => !c.Left).OrderBy(c => c.Row ?? int.MaxValue).ToList();
                if (lefts.Count == 0 || lefts.Count != rights.Count)
                {
                    return null;
                }
                // Left and right files are interleaved row by row, so L0, L1 and R0, R1 become
                // [L0, R0, L1, R1]. Plan's consecutive pairing then yields (L0, R0) and (L1, R1).
                return lefts.Zip(rights, (left, right) => new[] { left, right }).SelectMany(pair => pair).ToList();
            }

            private static bool IsConstrained(GridSlot slot) => slot.IsLocked || slot.IsColumnConstrained;

            /// <summary>
            /// Incoming files are never pinned. A placed file is pinned when ordering is off, when
            /// the licence has its default value, or when it is locked under any licence other than
            /// FullReorder.
            /// </summary>
            private bool IsPinned(Candidate candidate) =>
                candidate.Row.HasValue
                && (!_enabled || _licence == default
                    || (_licence != MatchLicence.FullReorder && candidate.Slot.IsLocked));

            private bool FitsColumn(Candidate candidate, bool left, IdentityEvidence evidence, GroupOrdering ordering)
            {
                // Under FullReorder, or when the file is already in the required column, it fits.
                if (_licence == MatchLicence.FullReorder || candidate.Left == left)
                {
                    return true;
                }
                // Pinned or column-bound files cannot switch columns.
                if (IsPinned(candidate) || candidate.Slot.IsColumnConstrained)
                {
                    return false;
                }
                // Other files may switch if they are incoming, if the group is one DMS document,
                // or if the order is Strong and did not come from a "doc-" rule.
                return !candidate.Row.HasValue
                    || evidence == IdentityEvidence.DmsDocument
                    || (ordering.Confidence == OrderConfidence.Strong
                        && ordering.DecidedBy?.StartsWith("doc-", StringComparison.Ordinal) != true);
            }

            private int FirstEmptyRow()
            {
                var index = _rows.FindIndex(r => r.IsEmpty);
                if (index >= 0)
                {
                    return index;
                }
                // The working rows grow as needed, so a plan can have more rows than the grid it
                // started from.
                _rows.Add(GridRow.Empty);
                return _rows.Count - 1;
            }

            private void SetSlot(int row, bool left, GridSlot slot)
            {
                // Rows are replaced with a copy holding the new slot, never changed in place, so
                // the original grid is left untouched.
                _rows[row] = left ? _rows[row] with { Left = slot } : _rows[row] with { Right = slot };
            }

            /// <summary>
            /// One occurrence of a file. Row is null for an incoming file, and Left is the column
            /// it currently sits in or was dropped on. It compares by reference, so two occurrences
            /// of the same file stay distinct in sets.
            /// </summary>
            private sealed class Candidate
            {
                public Candidate(GridSlot slot, int? row, bool left)
                {
                    Slot = slot;
                    Row = row;
                    Left = left;
                }

                public GridSlot Slot { get; }

                public IInputFile File => Slot.File;

                public int? Row { get; }

                public bool Left { get; }
            }

            /// <summary>
            /// A null Anchor means the pair goes to the first empty row.
            /// </summary>
            private sealed record Placement(Candidate Older, Candidate Newer, Candidate? Anchor);
        }
    }
}
