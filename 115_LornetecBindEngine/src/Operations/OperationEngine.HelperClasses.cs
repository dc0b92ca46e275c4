/*
 * Small helper objects for OperationEngine carry the state that LINQ predicates and per-item
 * callbacks need, so each check runs as an instance method over its fields. The hit checks decide
 * whether a find hit is new. A hit is new when some of its segments have no covering candidate in
 * the pool. When it has duplicates, its criteria are merged into claims on those duplicates
 * instead. Source addition records ops under one transaction step: one per source payload, plus an
 * optional group op and an addEntries op. It commits them, then commits carry ops for the created
 * documents under a second step. PageCountUpdate rewrites page counts in logged op payloads and
 * stored rows, then commits the ops it changed.
 */
using System.Text.Json.Nodes;
using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Engine.Redaction;
using Lornetec.Bind.Engine.Views;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations;

sealed partial class OperationEngine : IUndoQuery, IViewLog
{
    private sealed partial class NewHitScope
    {
        /// <summary>
        /// Returns true only when the duplicate lookup yields null and at least one segment of the
        /// hit has no covering pool candidate. An empty segment list makes All true, so such a hit
        /// is not new. When duplicates exist the hit is never new, and its criteria are folded into
        /// Claimed for each duplicate.
        /// </summary>
        internal bool IsNew(FindHit h)
        {
            var check = new HitCheck { Scope = this, Hit = h };
            var dupes = V6IfKCefdm3.gmhAwh1fhs(check.Hit, GqcfK3BqGgs);
            if (dupes == null) return !check.Hit.Segments.All(check.IsSegmentCovered);
            foreach (var d in dupes)
            {
                var note = new DuplicateNote { Duplicate = d };
                var id = MatterJson.Str(note.Duplicate, "id");
                // Seen starts with every criterion already tied to the duplicate, from its covers,
                // its IL5fKWOUmEP entry and earlier claims, so only criteria absent from all three
                // get claimed.
                note.Seen = Covers(note.Duplicate)
                    .Concat(IL5fKWOUmEP.GetValueOrDefault(id) ?? new List<string>())
                    .Concat(Claimed.GetValueOrDefault(id) ?? new List<string>())
                    .ToHashSet(StringComparer.Ordinal);
                // The hit's own criterion is tried before its covers. The predicate delegate is
                // cached on the note after first use, and Claimed gets a fresh list for an id the
                // first time a criterion passes.
                foreach (var c in new[] { check.Hit.Criterion }.Concat(check.Hit.Covers)
                                                    .Where(note.NewCriterion ?? (note.NewCriterion = note.IsNewCriterion)))
                    (Claimed.TryGetValue(id, out var l) ? l : Claimed[id] = new()).Add(c);
            }
            return false;
        }
    }

    private sealed class HitCheck
    {
        public FindHit Hit;
        public NewHitScope Scope;

        internal bool IsSegmentCovered(ValueTuple<int, JsonObject> s)
        {
            var check = new SegmentCheck
            {
                Owner = this,
                Segment = s,
            };
            // A segment counts as covered when any candidate in the scope's pool covers it, so an
            // empty pool leaves every segment uncovered.
            return Scope.Pool.Any(check.CoversSegment);
        }
    }

    private sealed class SegmentCheck
    {
        public ValueTuple<int, JsonObject> Segment;
        public HitCheck Owner;

        /// <summary>
        /// Without SameMark, a line covers the segment only if document, page and criterion match
        /// and its rects serialize to exactly the same JSON text. A segment with no "rects" never
        /// matches on this branch.
        /// </summary>
        internal bool CoversSegment(OperationEngine.HitCandidate l)
            => SameMark(Owner.Hit, Segment.Item1, l)
                || (l.Op().DocumentId == Owner.Hit.DocumentId
                    && l.Segment() == Segment.Item1
                    && MatterJson.Str(l.Hit(), "criterion") == Owner.Hit.Criterion
                    && l.Rects().ToJsonString() == Segment.Item2["rects"]?.ToJsonString());
    }

    private sealed class DuplicateNote
    {
        public JsonObject Duplicate;
        public HashSet<string> Seen;
        public Func<string, bool>? NewCriterion;

        /// <summary>
        /// Seen.Add runs only after the criterion differs from the duplicate's own, and it returns
        /// false on a repeat, so a criterion listed twice is claimed once. Example: duplicate
        /// criterion "a", Seen {"b"}, hit criteria "a","b","c","c" yields only "c".
        /// </summary>
        internal bool IsNewCriterion(string c)
            => c != MatterJson.Str(Duplicate, "criterion") && Seen.Add(c);
    }

    private sealed class HitContext
    {
        public FindHit Hit;
        public OperationEngine Engine;
    }

    private sealed class LineMatch
    {
        public int Page;
        public string Label;
        public string Text;
        public List<(double, double, double, double)> Rects;
        public HitContext Context;

        /// <summary>
        /// Document, page, label and text (through SameText) must all agree. After that, either
        /// SameMark must hold or every rect of this match must overlap one of the candidate's
        /// rects. With an empty Rects list the All test passes, so the identity checks alone
        /// decide.
        /// </summary>
        internal bool Matches(OperationEngine.HitCandidate l)
        {
            var line = new LineRects
            {
                Line = l,
            };
            return line.Line.Op().DocumentId == Context.Hit.DocumentId
                            && line.Line.Segment() == Page
                            && line.Line.DJpf5nL9e5p.Item2 == Label
                            && Context.Engine.SameText(line.Line.DJpf5nL9e5p.Item1, Text)
                            && (SameMark(Context.Hit, Page, line.Line)
                                || Rects.All(line.Overlaps));
        }
    }

    private sealed class LineRects
    {
        public OperationEngine.HitCandidate Line;

        internal bool Overlaps(ValueTuple<double, double, double, double> r)
        {
            var probe = new RectProbe
            {
                Rect = r,
            };
            // The candidate's rect JSON is converted by Rects and each result is tested with
            // RectsOverlap, so a candidate without rects never overlaps.
            return Rects(Line.Rects()).Any(probe.Overlaps);
        }
    }

    private sealed class RectProbe
    {
        public ValueTuple<double, double, double, double> Rect;

        internal bool Overlaps(ValueTuple<double, double, double, double> o)
            => OperationEngine.RectsOverlap(Rect, o);
    }

    private sealed class AudienceChange
    {
        public OperationEngine Engine;
        public List<string> Names;
        public JsonObject Current;
        public JsonObject Proposed;

        /// <summary>
        /// Prefers the audience set's hiddenFrom object. If the set or that key is missing, it
        /// falls back to the second name as "from" when there are at least two names, and otherwise
        /// to an empty object.
        /// </summary>
        internal JsonObject HiddenFrom(string id)
            => (Audiences.SetOf(Engine.Snapshot, id)?["hiddenFrom"] as JsonObject)
                    ?? (Names.Count > 1 ? new JsonObject { ["from"] = Names[1] } : []);

        /// <summary>
        /// An audience is excluded only when the proposal would newly hide it. It qualifies if the
        /// current state already hides it or the proposed state leaves it visible.
        /// </summary>
        internal bool Qualifies(string a)
            => Audiences.Hides(Engine.Snapshot, Current, a)
                || !Audiences.Hides(Engine.Snapshot, Proposed, a);
    }

    private sealed class VisibilityFilter
    {
        public long Since;
        public string Viewer;
        public HashSet<string> Hidden;
        public HashSet<string> Chosen;
        public Func<string, bool>? ChosenCover;

        /// <summary>
        /// Keeps entries stamped strictly after Since whose viewer part is unset or equals this
        /// viewer, so an entry stamped exactly at Since is dropped.
        /// </summary>
        internal bool IsNewer(KeyValuePair<(string, string?), long> w)
            => w.Value > Since
                && (w.Key.Item2 == null || w.Key.Item2 == Viewer);

        /// <summary>
        /// Hidden stores prefixed keys, "p:" for patterns and "t:" for types, so one name can be
        /// hidden as a pattern but not as a type.
        /// </summary>
        internal bool IsPatternShown(string p) => !Hidden.Contains("p:" + p);

        internal bool IsTypeShown(string t) => !Hidden.Contains("t:" + t);

        internal bool IsTypeListed(string t) => !Hidden.Contains("t:" + t);

        /// <summary>
        /// Tests the criterion's chip key, then the "p:" key of the group type's pattern, then the
        /// chip key of each covered criterion. The cover predicate is cached after first use.
        /// </summary>
        internal bool IsChosen(FindHit h)
            => Chosen.Contains(DecisionGroups.ChipKey(h.Criterion))
                || (h.Group is { } group && Chosen.Contains("p:" + DecisionGroups.PatternOf(group.Type)))
                || h.Covers.Any(ChosenCover ?? (ChosenCover = IsChosenCriterion));

        internal bool IsChosenCriterion(string c) => Chosen.Contains(DecisionGroups.ChipKey(c));
    }

    private sealed class KindMatch
    {
        public Op Reference;

        internal bool SameKind(Op c) => c.Kind == Reference.Kind;
    }

    private sealed class IdFilter
    {
        public HashSet<string> Ids;

        internal bool HasId(JsonObject b) => Ids.Contains(MatterJson.Str(b, "id"));
    }

    private sealed class RewindScope
    {
        public long Step;
        public OperationEngine Engine;

        internal Op Rewind(Op o) => o.Until(Step);

        internal IReadOnlyList<SnapshotRow> BaseRows(SnapshotEntity e)
            => Engine._session.Snapshot.BaseRows(e);
    }

    private sealed class GroupFilter
    {
        public HashSet<string> Kept;

        /// <summary>
        /// Ops that are not groups always pass, and a group passes only if its id is in Kept.
        /// </summary>
        internal bool Keeps(Op o) => !o.IsGroup || Kept.Contains(o.Id);
    }

    private sealed class SnapshotWrite
    {
        public MatterSession Session;
        public OperationEngine Engine;

        /// <summary>
        /// Copies the engine snapshot into the session snapshot and always returns 0.
        /// </summary>
        internal int Write()
        {
            WriteSnapshot(Session.Snapshot, Engine.Snapshot);
            return 0;
        }
    }

    private sealed class SourceAddition
    {
        public AddSourcesPlaceDto? Place;
        public OperationEngine Engine;
        public IReadOnlyList<AddedSource> Sources;

        /// <summary>
        /// Returns the group op id, or else the first recorded op id, or else an empty string,
        /// together with the distinct document ids. The place is checked before the step counter
        /// advances.
        /// </summary>
        internal (string, IReadOnlyList<string>) Apply()
        {
            AdditionState state = new AdditionState
            {
                Addition = this,
            };
            if (Place != null) Engine.CheckPlace(Place);
            state.Step = ++Engine.LastTx;
            state.Ops = [];
            state.Group = null;
            state.Documents = [];
            state.Created = [];
            // KnownIds starts from the library ids, and SourceRows adds each id it assigns, so new
            // ids avoid both existing documents and earlier rows of this addition.
            state.KnownIds = MatterJson.Objects(Engine.Snapshot, "library")
                .Select(xa.dlp.dwe).ToHashSet();
            foreach (var source in Sources)
            {
                var rows = new SourceRows
                {
                    State = state,
                    Source = source,
                };
                // A source without a payload only references documents, so their ids are gathered
                // for placement and no op is recorded for it.
                if (rows.Source.Payload == null)
                    rows.State.Documents.AddRange(rows.Source.Documents.Select(xa.dlp.dwf));
                else
                {
                    // GroupId() is evaluated as an argument before Record runs, so a needed group
                    // op is recorded ahead of the first addSource op. Rows runs inside Record with
                    // the new op id, and that is what fills Documents and Created.
                    rows.State.Record("addSource", rows.Source.Payload.DeepClone().AsObject(), "matter", null, rows.State.GroupId(), rows.Rows);
                    Engine.OpenBatches.Remove("matter");
                }
            }

            // Repeated ids are collapsed, so a document shared by several sources is placed once.
            List<string> documentIds = [.. state.Documents.Distinct()];
            if (Place != null && documentIds.Count > 0)
            {
                var payload = new JsonObject { ["documentIds"] = new JsonArray(documentIds.Select(xa.dlp.dwg).ToArray()) };
                MatterJson.Put(payload, "parentId", Place.ParentId);
                MatterJson.Put(payload, "index", Place.Index);
                // The entries op shares the group and step of the source ops, so adding and
                // placing commit together.
                Op entries = state.Record("addEntries", payload, "bundle", Place.BundleId, state.GroupId());
                Engine.OpenBatches.Remove(entries.ChainKey);
            }

            if (state.Ops.Count > 0)
                Engine.FinishCommit(state.Ops);
            if (state.Created.Count > 0)
            {
                StructureStep structure = new StructureStep
                {
                    State = state,
                };
                // one step to structure a whole addition, whatever its size
                structure.Step = ++Engine.LastTx;
                // Each created document contributes the ops from OpsFor, all stamped with
                // structure.Step. Documents that only referenced existing ids contribute none.
                Engine.FinishCommit(structure.State.Created.SelectMany(structure.OpsFor).ToList());
            }

            return (state.Group?.Id ?? state.Ops.FirstOrDefault()?.Id ?? "", documentIds);
        }
    }

    private sealed class AdditionState
    {
        public Op? Group;
        public List<string> Documents;
        public HashSet<string> KnownIds;
        public List<string> Created;
        public long Step;
        public List<Op> Ops;
        public SourceAddition Addition;

        internal string? GroupId()
        {
            // The group is created lazily and only when the addition has a place or more than one
            // source, so a single unplaced source is recorded ungrouped. The group op itself has
            // no group id.
            if (Group == null && (Addition.Place != null || Addition.Sources.Count > 1))
                Group = Record("group", new JsonObject { ["of"] = "addSource" }, "matter", null, null);
            return Group?.Id;
        }

        /// <summary>
        /// Each op gets origin "manual", is marked applied at the shared Step and is appended to
        /// Ops in call order. Made is computed from the op's own id so that row ids can derive from
        /// it.
        /// </summary>
        internal Op Record(string kind, JsonObject payload, string scope, string? bundleId, string? groupId, Func<string, string[]>? made = null)
        {
            var op = new Op
            {
                Id = Addition.Engine.NewId("op"),
                Scope = scope,
                BundleId = bundleId,
                Kind = kind,
                Payload = payload,
                Origin = "manual",
                GroupId = groupId,
            };
            op.Made = made?.Invoke(op.Id);
            Addition.Engine.RecordTransition(op, Step, "applied", null);
            Ops.Add(op);
            return op;
        }
    }

    private sealed class SourceRows
    {
        public AddedSource Source;
        public AdditionState State;

        /// <summary>
        /// The array begins with the prefix, followed by one serialized row per new document. A
        /// document without a definition adds no row and goes into Documents but not Created.
        /// Example: id "x" with two documents needing ids gives "src-x", then rows with ids
        /// "src-x-0" and "src-x-1".
        /// </summary>
        internal string[] Rows(string id)
        {
            var prefix = "src-" + id;
            var next = 0;
            var rows = new List<string> { prefix };
            foreach (var (documentId, definition) in Source.Documents)
            {
                if (definition == null) { State.Documents.Add(documentId); continue; }
                var def = definition.DeepClone().AsObject();
                // A supplied id is kept only if no library document or earlier row already uses
                // it. Otherwise the counter supplies the next prefix-n id.
                var newId = documentId is { } l && !State.KnownIds.Contains(l) ? l : $"{prefix}-{next++}";
                State.KnownIds.Add(newId);
                def["id"] = newId;
                // The definition needs at least one version, because First throws on none. Only
                // that first version gets a sha256 filled in when it is missing.
                var version = MatterJson.Objects(def, "versions").First();
                if (MatterJson.Str(version, "sha256") == null)
                    version["sha256"] = State.Addition.Engine.KcuA3eIQPo(newId);
                def["sourceId"] = prefix;
                rows.Add(def.ToJsonString(SnapshotJson.Options));
                State.Documents.Add(newId);
                State.Created.Add(newId);
            }

            return rows.ToArray();
        }
    }

    private sealed class StructureStep
    {
        public long Step;
        public AdditionState State;

        internal IEnumerable<Op> OpsFor(string id)
        {
            OperationEngine engine = State.Addition.Engine;
            int? adopted = MatterJson.Doc(engine.Snapshot, id) is { } doc ? MatterJson.Int(doc, "adoptedVersion") : null;
            // The adopted version is read from the document as it now stands in the snapshot, and
            // falls back to 1 when the document or the field is absent.
            return engine.CarryOps(id, 0, adopted ?? 1, engine.NewId("op"), Step, false);
        }
    }

    private sealed partial class PageCountUpdate
    {
        public OperationEngine Engine;
        public string DocumentId;
        public int Version;
        public int PageCount;
        public Func<Op, bool>? Affects;

        /// <summary>
        /// Returns null when nothing changed. Otherwise it marks the changed ops dirty, requests a
        /// refold and returns the commit result.
        /// </summary>
        internal MatterChangedDto? SetPageCount()
        {
            // Ops selected by Affects get the new page count written straight into their payload.
            var affected = Engine._log.Where(Affects ?? (Affects = IsAffected)).ToList();
            foreach (var o in affected)
                o.Payload["pageCount"] = PageCount;
            foreach (var o in Engine._log.Where(xa.dlp.dwh))
            {
                // Entry 0 of Made is skipped, matching the layout from SourceRows where that entry
                // is the source prefix rather than a row.
                for (int i = 1; i < o.Made!.Length; i++)
                {
                    var row = JsonNode.Parse(o.Made[i])!.AsObject();
                    // A row is rewritten only when it belongs to this document, its count differs
                    // and its first version has the target version number.
                    if (MatterJson.Str(row, "id") != DocumentId || MatterJson.Int(row, "pageCount") == PageCount) continue;
                    if (MatterJson.Objects(row, "versions").FirstOrDefault() is not { } version
                        || MatterJson.Int(version, "version") != Version) continue;
                    row["pageCount"] = PageCount;
                    // Made is rebuilt as a new array with just this row replaced. An op holding
                    // several matching rows is added to affected once per row.
                    o.Made = [.. o.Made[..i], row.ToJsonString(SnapshotJson.Options), .. o.Made[(i + 1)..]];
                    affected.Add(o);
                }
            }
            if (affected.Count == 0) return null;
            Engine.DirtyOps.UnionWith(affected);
            Engine.RefoldNeeded = true;
            return Engine.FinishCommit(affected);
        }
    }
}
