/*
 * Projects one tracked-change (revision) document onto its two original documents, so each change
 * can be shown at the right place in each original. First, every paragraph's atoms are read into a
 * shared weave and numbered into change groups. Moves, numbering and table regions are then
 * applied to that weave. Each side then gathers the atoms it shows under that side's paragraph ids
 * and aligns their text with the source paragraph to get spans in source coordinates. The weave
 * and group table must be complete before MoveParts, TableRegions or either side reads them, since
 * all of them share that state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.RedlineSideBySide
{
    // Two side documents derived from ONE revision document: one reader, one identity map,
    // one coordinate space.
    internal static class RevisionProjector
    {
        // `revisionPath` is the REVISION document; `leftSourcePath`/`rightSourcePath` are the two
        // originals each side's text is aligned against.
        public static RevisionProjection Project(string revisionPath, string leftSourcePath, string rightSourcePath)
        {
            // Disposed only when Project returns, so the revision elements held in the weave,
            // idMap and groups come from a document that stays open for every step below.
            using var revision = DocxDocument.Open(revisionPath);

            // Every part's `w:p`, in reading order. A part without a body contributes nothing.
            var revisionParagraphs = revision.ContentParts
                .SelectMany(part => part.XRoot == null
                    ? Enumerable.Empty<(string part, XElement p)>()
                    : part.XRoot.Descendants(XNames.W.p).Select(p => (part: part.Uri.ToString(), p: p)))
                .ToArray();

            // Each `w:moveFrom`/`w:moveTo` wrapper and the name of the move range that opened it, per part.
            var idMap = revision.ContentParts
                .Where(part => part.XRoot != null)
                .SelectMany(part => MoveIds(part.XRoot!))
                .ToDictionary(kv => kv.Key, kv => kv.Value);

            // Group ids are global and numbered from 1 in the order ReadAtoms creates them, so
            // they follow reading order across all parts.
            var groups = new Dictionary<int, ChangeGroup>();
            // Keyed by the revision paragraph element; filled in the loop below, later handed to
            // MoveParts, TableRegions and both side projections, and read by Signature.
            var weave = new Dictionary<XElement, List<Atom>>();
            var numbering = new NumberingSpans();
            // The left original is opened only to build the formatting spans, and it stays open
            // until Project returns.
            using var leftSource = DocxDocument.Open(leftSourcePath);
            var formatting = new FormattingSpans(revision, leftSource);

            // Each paragraph's atoms must be stored before numbering visits it, because Visit
            // receives that same list and the group table ReadAtoms just extended.
            foreach (var (part, paragraph) in revisionParagraphs)
            {
                weave[paragraph] = ReadAtoms(part, paragraph, idMap, groups, formatting);
                numbering.Visit(part, paragraph, weave[paragraph], groups);
            }

            // Runs only after every paragraph has been woven, because it receives the full weave,
            // groups and idMap at once.
            MoveParts.Apply(revisionParagraphs, weave, groups, idMap);

            // Found after the move step, so the regions see the weave as MoveParts left it.
            var tableRegions = TableRegions.Find(revisionParagraphs, weave, groups, numbering.OwnGroups);

            // The second value ProjectSide returns is that side's fallback-to-choice id map, named
            // leftIds/rightIds here and used by Route below.
            var (side, leftIds, leftRunners, route) = ProjectSide(Side.Left, revision, revisionParagraphs, weave, Signature, leftSourcePath);
            var (other, rightIds, rightRunners, routeRight) = ProjectSide(Side.Right, revision, revisionParagraphs, weave, Signature, rightSourcePath);
            // Numbering and table regions are added to each side only after both sides exist, each
            // through that side's own PieceRoute.
            side = tableRegions.Apply(numbering.AddTo(side, route), route);
            other = tableRegions.Apply(numbering.AddTo(other, routeRight), routeRight);

            // Builds new group records with routed ids and leaves the original groups dictionary
            // as it was: each id first swaps a fallback paragraph id for its choice id, then goes
            // through that side's runner routing.
            var routedGroups = groups.ToDictionary(kv => kv.Key, kv => kv.Value with
            {
                LeftParaId = Route(kv.Value.Part, kv.Value.LeftParaId, leftIds, leftRunners),
                RightParaId = Route(kv.Value.Part, kv.Value.RightParaId, rightIds, rightRunners),
            });

            var (revisionByKey, revisionIdByRun) = RevisionKeys(revisionParagraphs);

            return new RevisionProjection(side, other,
                routedGroups,
                revisionByKey, revisionIdByRun);

            // Key passed to runner routing for each paragraph: per atom its character, its numeric
            // kind and, for Restyle atoms, the formatting key, then the paragraph's numbering
            // signature. For example, an unchanged 'a' followed by a restyled 'b' gives "a",
            // Match's number, "b", Restyle's number and the key.
            string Signature(XElement paragraph) =>
                string.Concat(weave[paragraph].Select(atom =>
                    $"{atom.Value}{(int)atom.Kind}{(atom.Kind == SpanKind.Restyle ? RestyleKey(paragraph, atom) : null)}"))
                + NumberingSpans.Signature(paragraph);

            // The formatting lookup is asked with the atom's kind set to Match, not Restyle.
            string? RestyleKey(XElement paragraph, Atom atom)
            {
                atom.Kind = SpanKind.Match;
                return formatting.Of(paragraph, atom)?.Key;
            }

            // A null id, or an id with no fallback entry, goes to runners.Route unchanged.
            static string? Route(string part, string? id, IReadOnlyDictionary<string, string> map, RunnerRouting runners) =>
                runners.Route(part, id != null && map.TryGetValue(id, out var traced) ? traced : id);
        }

        // Each revision paragraph's left/right ids, keyed by its revision id, and the revision id
        // keyed by the `runIds` of its first run that carries visible text.
        private static (Dictionary<string, (string? leftParaId, string? rightParaId)> byRevisionId, Dictionary<string, string> revisionIdByRun)
            RevisionKeys(IEnumerable<(string part, XElement p)> revisionParagraphs)
        {
            // The first paragraph seen for a revision id wins; later paragraphs with the same id
            // are skipped whole.
            var byRevisionId = new Dictionary<string, (string? leftParaId, string? rightParaId)>();
            var revisionIdByRun = new Dictionary<string, string>();
            foreach (var (_, paragraph) in revisionParagraphs)
            {
                var revisionId = paragraph.Attribute(DR.revisionParaId)?.Value;
                if (revisionId == null || byRevisionId.ContainsKey(revisionId))
                    continue;

                byRevisionId[revisionId] = (paragraph.Attribute(DR.leftParaId)?.Value, paragraph.Attribute(DR.rightParaId)?.Value);
                // Only a run whose w:t or w:delText holds non-whitespace text counts. A paragraph
                // with none, or whose chosen run has no runIds, adds nothing to revisionIdByRun.
                // When a later paragraph's run has the same runIds, it overwrites the earlier
                // entry.
                var runIds = paragraph.Descendants(XNames.W.r)
                    .FirstOrDefault(run => run.Elements().Any(e =>
                        (e.Name == XNames.W.t || e.Name == XNames.W.delText) && e.Value.Trim().Length > 0))
                    ?.Attribute(DR.runIds)?.Value;
                if (runIds != null)
                    revisionIdByRun[runIds] = revisionId;
            }
            return (byRevisionId, revisionIdByRun);
        }

        private static List<Atom> ReadAtoms(string part, XElement paragraph, IReadOnlyDictionary<XElement, string> moveIds,
            Dictionary<int, ChangeGroup> groups, FormattingSpans formatting)
        {
            // Atoms are indexed one per character of the paragraph text, which ProjectParagraph
            // relies on when it indexes the alignment map by atom position.
            var atoms = ParagraphAtoms.Read(paragraph);

            // A whole inserted or deleted paragraph: its unchanged atoms take the paragraph's kind.
            if (ParagraphKind(paragraph) is SpanKind whole)
            {
                // Only Match atoms take the paragraph's kind; atoms already marked as moves or
                // edits keep theirs.
                for (var i = 0; i < atoms.Count; i++)
                {
                    if (atoms[i].Kind == SpanKind.Match)
                    {
                        var atom = atoms[i];
                        atom.Kind = whole;
                        atoms[i] = atom;
                    }
                }
            }

            // lastKey restarts for each paragraph, so a group never spans two paragraphs.
            string? lastKey = null;
            var group = 0;
            for (var i = 0; i < atoms.Count; i++)
            {
                // A formatting difference turns any atom into Restyle, including one just given
                // the paragraph's insert or delete kind.
                var restyle = formatting.Of(paragraph, atoms[i]);
                if (restyle != null)
                {
                    var restyled = atoms[i];
                    restyled.Kind = SpanKind.Restyle;
                    atoms[i] = restyled;
                }

                var kind = atoms[i].Kind;
                string? moveId = null;
                if (kind is SpanKind.MoveFrom or SpanKind.MoveTo)
                {
                    var wrapper = atoms[i].Source.Ancestors()
                        .FirstOrDefault(a => a.Name == XNames.W.moveFrom || a.Name == XNames.W.moveTo);
                    // When no move wrapper is found, or the wrapper has no recorded range name,
                    // the move id is the empty string; the key still separates MoveFrom from
                    // MoveTo, and the group gets a null move name.
                    moveId = wrapper != null && moveIds.TryGetValue(wrapper, out var name) ? name : string.Empty;
                }

                // Insert and Delete share one key, so an adjacent deletion and insertion form one
                // group. Restyles split by formatting key, and moves split by kind and range name.
                var key = kind switch
                {
                    SpanKind.Match => "match",
                    SpanKind.Delete or SpanKind.Insert => "edit",
                    SpanKind.Restyle => "restyle:" + restyle!.Key,
                    _ => $"{kind}:{moveId}",
                };

                // A new group starts whenever the key changes, even back to a key used earlier.
                // For example, keys match, edit, edit, match with 4 existing groups give groups 5,
                // 6, 6, 7.
                if (key != lastKey)
                {
                    lastKey = key;
                    group = groups.Count + 1;
                    // The group records the paragraph's left and right ids as they stand now;
                    // Project later replaces them with routed ids. Deltas are set only for restyle
                    // groups.
                    groups[group] = new ChangeGroup(group, part,
                        paragraph.Attribute(DR.leftParaId)?.Value,
                        paragraph.Attribute(DR.rightParaId)?.Value,
                        string.IsNullOrEmpty(moveId) ? null : moveId) { Deltas = restyle?.Deltas };
                }

                var grouped = atoms[i];
                grouped.Group = group;
                atoms[i] = grouped;
            }
            return atoms;
        }

        // An inserted paragraph has only a right id, a deleted one only a left id.
        private static SpanKind? ParagraphKind(XElement paragraph)
        {
            var changeType = paragraph.Attribute(DR.changeType)?.Value;
            var noLeft = paragraph.Attribute(DR.leftParaId) == null;
            var noRight = paragraph.Attribute(DR.rightParaId) == null;
            // A change type whose ids do not agree with it (for example "Insert" with a left id)
            // yields null, so the atoms keep their own kinds.
            return changeType switch
            {
                "Insert" when noLeft && !noRight => SpanKind.Insert,
                "Delete" when !noLeft && noRight => SpanKind.Delete,
                _ => null,
            };
        }

        private static IEnumerable<KeyValuePair<XElement, string>> MoveIds(XElement root)
        {
            // Each wrapper takes the name of the latest range start of its own direction before it
            // in document order, and nothing clears that name. Wrappers before any named start are
            // not yielded.
            string? fromName = null;
            string? toName = null;
            foreach (var element in root.Descendants())
            {
                if (element.Name == XNames.W.moveFromRangeStart)
                    fromName = element.Attribute(XNames.W.name)?.Value;
                else if (element.Name == XNames.W.moveToRangeStart)
                    toName = element.Attribute(XNames.W.name)?.Value;
                else if (element.Name == XNames.W.moveFrom && fromName != null)
                    yield return new KeyValuePair<XElement, string>(element, fromName);
                else if (element.Name == XNames.W.moveTo && toName != null)
                    yield return new KeyValuePair<XElement, string>(element, toName);
            }
        }

        private static (SideProjection side, IReadOnlyDictionary<string, string> fallbackToChoice, RunnerRouting runners, PieceRoute route) ProjectSide(
            Side side, DocxDocument revision, IReadOnlyList<(string part, XElement p)> revisionParagraphs,
            IReadOnlyDictionary<XElement, List<Atom>> weave, Func<XElement, string> signature, string sourcePath)
        {
            // The source's rendered paragraphs and its fallback-to-choice ids are read fresh for
            // each side.
            var (sourceParagraphs, fallbackToChoice) = ReadSource(sourcePath);
            var idName = side == Side.Left ? DR.leftParaId : DR.rightParaId;
            var clusters = SourceClusters.From(revisionParagraphs.Select(p => p.p), side == Side.Left ? DR.leftParaIds : DR.rightParaIds);
            var runners = RunnerRouting.ResolveFor(revision, sourcePath, side, signature);
            // Visible atoms per side paragraph id; revision paragraphs that route to the same id
            // are appended in reading order.
            var atomsById = new Dictionary<string, List<Atom>>();
            // How many revision paragraphs contributed to each id; reported on the paragraph
            // projection.
            var copies = new Dictionary<string, int>();
            // The part that first claimed each id; a later claim from another part is refused.
            var partById = new Dictionary<string, string>();
            var unmapped = 0;
            var refused = 0;
            var fallbacks = new List<(string part, string id, XElement paragraph)>();

            // Paragraphs with no id for this side are only counted. Fallback paragraphs wait until
            // all others are collected, so a directly collected choice takes priority.
            foreach (var (part, paragraph) in revisionParagraphs)
            {
                var id = paragraph.Attribute(idName)?.Value;
                if (id == null)
                    unmapped++;
                else if (ParagraphAtoms.IsInFallback(paragraph))
                    fallbacks.Add((part, id, paragraph));
                else
                    Collect(part, id, paragraph);
            }

            // Fallback paragraphs count only where their choice paragraph was not collected itself.
            var collected = atomsById.Keys.ToHashSet();
            foreach (var (part, id, paragraph) in fallbacks)
            {
                // The collected set is a snapshot taken before this loop, so fallbacks collected
                // here do not block one another.
                if (fallbackToChoice.TryGetValue(id, out var choiceId) && !collected.Contains(choiceId))
                    Collect(part, choiceId, paragraph);
            }

            var paragraphs = new List<ParagraphProjection>();
            var spans = new List<ProjectedSpan>();
            var clusterMembers = new Dictionary<string, string[]>();
            // A clustered id is aligned against its members' joined text, and its spans are split
            // back onto the members. Other ids use the source paragraph found through runner
            // routing, and ids matching neither produce no paragraph and are listed in missing.
            foreach (var (id, atoms) in atomsById)
            {
                var members = clusters.Members(id);
                if (members != null)
                {
                    var joined = SourceClusters.Join(members, sourceParagraphs);
                    clusterMembers[id] = joined.Parts.Select(part => part.Item1).ToArray();
                    var (paragraph, paragraphSpans) = ProjectParagraph(id, joined.Text, atoms, copies[id]);
                    paragraphs.Add(paragraph);
                    spans.AddRange(paragraphSpans.SelectMany(joined.Split));
                }
                else if (sourceParagraphs.TryGetValue(runners.SourceId(id), out var source))
                {
                    var (paragraph, paragraphSpans) = ProjectParagraph(id, source.text, atoms, copies[id]);
                    paragraphs.Add(paragraph);
                    spans.AddRange(paragraphSpans);
                }
            }

            // Unchanged spans are kept apart in MatchSpans, so the main span list holds only
            // changes and restyles.
            var matchSpans = spans.Where(s => s.Kind == SpanKind.Match).ToArray();
            spans.RemoveAll(s => s.Kind == SpanKind.Match);
            var missing = atomsById.Keys
                .Where(id => clusters.Members(id) == null && !sourceParagraphs.ContainsKey(runners.SourceId(id)))
                .ToArray();
            // Source ids claimed directly or as cluster members; every other source paragraph is
            // counted as unclaimed under its category string.
            var covered = atomsById.Keys.SelectMany(id => clusters.Members(id) ?? new[] { id }).ToHashSet();
            var unclaimedByKind = sourceParagraphs
                .Where(kv => !covered.Contains(kv.Key))
                .GroupBy(kv => kv.Value.kind)
                .ToDictionary(g => g.Key, g => g.Count());

            var projection = new SideProjection(side, sourceParagraphs.Count, unmapped, refused, missing, unclaimedByKind,
                paragraphs, spans, runners.Split)
            {
                MatchSpans = matchSpans,
                ClusterMembers = clusterMembers,
            };
            return (projection, fallbackToChoice, runners, new PieceRoute(RoutePiece));

            // Routing may rename the id, or refuse it when it returns null; when TryRoute returns
            // false the id passes as given. The id is then reduced to its cluster root before the
            // part ownership check.
            void Collect(string part, string id, XElement paragraph)
            {
                if (runners.TryRoute(part, id, out var routed))
                {
                    if (routed == null)
                    {
                        refused++;
                        return;
                    }
                    id = routed;
                }

                id = clusters.Root(id);
                if (partById.TryGetValue(id, out var owner) && owner != part)
                {
                    refused++;
                    return;
                }
                partById[id] = part;

                var visible = weave[paragraph].Where(a => ParagraphAtoms.IsVisibleOn(a.Kind, side));
                if (!atomsById.TryGetValue(id, out var list))
                    atomsById[id] = list = new List<Atom>();
                list.AddRange(visible);
                copies[id] = copies.GetValueOrDefault(id) + 1;
            }

            // Gives a routed id only when its cluster root was collected from this same part;
            // otherwise null.
            string? RoutePiece(string part, string id)
            {
                var routed = runners.Route(part, id);
                if (routed == null || partById.GetValueOrDefault(clusters.Root(routed)) != part)
                    return null;
                return routed;
            }
        }

        // Rendered paragraph text and category per `w14:paraId`, and the choice paragraph id per fallback paragraph id.
        private static (Dictionary<string, (string text, string kind)> paragraphs, Dictionary<string, string> fallbackToChoice) ReadSource(string path)
        {
            using var source = DocxDocument.Open(path);
            var paragraphs = new Dictionary<string, (string text, string kind)>();
            var fallbackToChoice = new Dictionary<string, string>();
            foreach (var part in source.ContentParts)
            {
                if (part.XRoot == null)
                    continue;

                // A fallback is mapped only when both it and its choice carry a w14:paraId; a
                // repeated fallback id keeps the last choice.
                foreach (var (fallback, choice) in ParagraphAtoms.FallbackToChoice(part.XRoot))
                {
                    var fallbackId = fallback.Attribute(XNames.W14.paraId)?.Value;
                    if (fallbackId == null)
                        continue;
                    var choiceId = choice.Attribute(XNames.W14.paraId)?.Value;
                    if (choiceId != null)
                        fallbackToChoice[fallbackId] = choiceId;
                }

                // Paragraphs without a w14:paraId are skipped, and a repeated id across parts
                // keeps the last one read.
                foreach (var paragraph in ParagraphAtoms.RenderedParagraphs(part.XRoot))
                {
                    var id = paragraph.Attribute(XNames.W14.paraId)?.Value;
                    if (id == null)
                        continue;
                    var text = ParagraphAtoms.Text(paragraph);
                    paragraphs[id] = (text, Category(part.Uri.ToString(), paragraph, text));
                }
            }
            return (paragraphs, fallbackToChoice);
        }

        private static string Category(string partUri, XElement paragraph, string text)
        {
            // Tested in order on the part URI, so "header" wins over any later match; everything
            // else is body.
            var place = partUri.Contains("header") ? "header"
                : partUri.Contains("footer") ? "footer"
                : partUri.Contains("footnotes") || partUri.Contains("endnotes") ? "note"
                : "body";
            // Tested in order, so a paragraph in a table inside a textbox is "textbox". A result
            // looks like "body/table/text".
            var container = paragraph.Ancestors(XNames.W.txbxContent).Any() ? "textbox"
                : paragraph.Ancestors(XNames.W.sdt).Any() ? "sdt"
                : paragraph.Ancestors(XNames.W.tbl).Any() ? "table"
                : "flow";
            // Text made only of object replacement characters (U+FFFC) counts as "objects".
            var content = text.Length == 0 ? "empty" : text.All(c => c == '\uFFFC') ? "objects" : "text";
            return $"{place}/{container}/{content}";
        }

        private static (ParagraphProjection paragraph, IEnumerable<ProjectedSpan> spans) ProjectParagraph(
            string id, string sourceText, IReadOnlyList<Atom> atoms, int copies)
        {
            var revisionText = new string(atoms.Select(a => a.Value).ToArray());
            // map[i] is the source index of revision character i, or negative when that character
            // has no partner.
            var map = TextAligner.Align(revisionText, sourceText);
            var bothBlank = TextAligner.TextLength(revisionText, false) == 0 && TextAligner.TextLength(sourceText, false) == 0;
            var aligned = TextAligner.AlignedTextCount(revisionText, map, bothBlank);
            var length = Math.Max(TextAligner.TextLength(revisionText, bothBlank), TextAligner.TextLength(sourceText, bothBlank));

            AlignmentOutcome outcome;
            // Anything other than an exact ordinal match passes as Aligned when at least 90% of
            // the counted length aligns. For example, with length 20, 18 aligned characters give
            // Aligned and 17 give Dropped. With zero length, every character must map and the raw
            // lengths must match.
            if (string.Equals(revisionText, sourceText, StringComparison.Ordinal))
                outcome = AlignmentOutcome.Exact;
            else if (aligned == length && revisionText.Length == sourceText.Length)
                outcome = AlignmentOutcome.CaseInsensitive;
            else if (length != 0)
                outcome = aligned >= 0.9 * length ? AlignmentOutcome.Aligned : AlignmentOutcome.Dropped;
            else if (revisionText.Length != sourceText.Length || !map.All(i => i >= 0))
                outcome = AlignmentOutcome.Dropped;
            else
                outcome = AlignmentOutcome.Aligned;

            var changed = atoms.Count(IsChange);
            // A dropped paragraph is still listed with its change count, but with no aligned
            // changes and no spans.
            var alignedChanges = outcome == AlignmentOutcome.Dropped
                ? 0
                : atoms.Where((atom, i) => IsChange(atom) && map[i] >= 0).Count();
            var spans = outcome == AlignmentOutcome.Dropped
                ? Enumerable.Empty<ProjectedSpan>()
                : Spans(id, atoms, map, sourceText);
            return (new ParagraphProjection(id, sourceText, revisionText, copies, outcome, changed, alignedChanges), spans);

            // Restyles are not counted as changes.
            static bool IsChange(Atom atom) => atom.Kind is not (SpanKind.Match or SpanKind.Restyle);
        }

        // One span per run of atoms sharing kind, group and origin, placed at the source
        // coordinates their aligned characters map to.
        private static IEnumerable<ProjectedSpan> Spans(string id, IReadOnlyList<Atom> atoms, int[] map, string sourceText)
        {
            // Each span covers a maximal run of neighbouring atoms with the same kind, group and
            // origin.
            var i = 0;
            while (i < atoms.Count)
            {
                var kind = atoms[i].Kind;
                var group = atoms[i].Group;
                var origin = Origin(atoms[i]);
                var start = i;
                while (i < atoms.Count && atoms[i].Kind == kind && atoms[i].Group == group && Origin(atoms[i]) == origin)
                    i++;

                // The search may run past this run's end, so an unmapped run starts where the next
                // mapped atom lands, or at the end of the source text.
                var from = FirstMapped(map, start, sourceText.Length);
                var last = LastMapped(map, start, i);
                // When the run maps nothing, the span is empty at from. For example, run maps [-1,
                // 4, 5] give from 4, to 6 and the text source[4..6].
                var to = Math.Max(from, last >= 0 ? last + 1 : from);
                yield return new ProjectedSpan(id, from, to, kind, sourceText.Substring(from, to - from), group, false) { Origin = origin };
            }
        }

        /// <summary>
        /// An alias set on the atom wins; otherwise the runIds of the enclosing run (or the atom's
        /// source itself, if it is a run) is used.
        /// </summary>
        internal static string? Origin(Atom atom) =>
            atom.Alias ?? atom.Source.AncestorsAndSelf(XNames.W.r).FirstOrDefault()?.Attribute(DR.runIds)?.Value;

        private static int FirstMapped(int[] map, int start, int fallback)
        {
            for (var i = start; i < map.Length; i++)
            {
                if (map[i] >= 0)
                    return map[i];
            }
            return fallback;
        }

        /// <summary>
        /// Unlike FirstMapped, this searches only inside the run, backwards from its end, and
        /// returns -1 when nothing is mapped.
        /// </summary>
        private static int LastMapped(int[] map, int start, int end)
        {
            for (var i = end - 1; i >= start; i--)
            {
                if (map[i] >= 0)
                    return map[i];
            }
            return -1;
        }
    }
}
