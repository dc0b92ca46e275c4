/*
 * Builds the newest-first, paged history list for a matter. It filters the matter view's operation
 * rows by scope, kind, actor and chain, and at bundle or matter scope merges in matter records and
 * bundle finals. The local functions inside List share the scope, bundle and entry resolved at its
 * start. Records are built as DTOs before sorting, while operations become DTOs only for the rows
 * on the returned page. DisplayParams and the helpers below flatten an operation's payload and add
 * readable names, and TrailRecord reuses the same record mapping for mark trails.
 */
using System.Globalization;
using System.Text.Json.Nodes;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Views;

/// <summary>History list over <see cref="ViewMatter"/> with scope toggle.</summary>
internal static class HistoryView
{
    /// <summary>
    /// Names of every OperationKind value, compared ordinally; an operation whose Kind string is
    /// not among them never reaches the list.
    /// </summary>
    private static readonly HashSet<string> OperationKinds =
        Enum.GetValues<OperationKind>().Select(ViewJson.Name<OperationKind>).ToHashSet(StringComparer.Ordinal);

    public static Page<HistoryEntryDto> List(ViewMatter m, IUndoQuery undo, HistoryQueryDto q)
    {
        // With no explicit scope, the most specific id decides: an entry id wins over a document
        // id, which wins over a bundle id, else matter; a query naming both a document and a
        // bundle therefore resolves to Document.
        var scope = q.Scope
            ?? (!string.IsNullOrEmpty(q.EntryId) ? HistoryQueryScope.Entry
                 : !string.IsNullOrEmpty(q.DocumentId) ? HistoryQueryScope.Document
                 : !string.IsNullOrEmpty(q.BundleId) ? HistoryQueryScope.Bundle
                 : HistoryQueryScope.Matter);
        // The show toggle picks the kinds unless kinds are set.
        IReadOnlyList<HistoryKind> kinds = q.Kinds ?? (q.Show == HistoryQueryShow.Approval
            ? new[] { HistoryKind.Approval }
            : new[] { HistoryKind.Operation, HistoryKind.Record });
        // Only an explicit bundle id restricts Reaches; a null bundle makes every operation reach.
        var bundle = string.IsNullOrEmpty(q.BundleId) ? null : m.Bundle(q.BundleId);
        // At entry scope the entry is looked up in the named bundle, or else in the first bundle
        // whose tree holds it; if neither holds it, entry stays null and Involves matches nothing.
        var entryBundle = scope == HistoryQueryScope.Entry
            ? bundle ?? m.Bundles.FirstOrDefault(b => ViewTree.FindEntry(b.Root, q.EntryId ?? "") is not null)
            : null;
        var entry = entryBundle is null ? null : ViewTree.FindEntry(entryBundle.Root, q.EntryId ?? "");

        // Decides whether an operation touches the selected bundle, recursing through group
        // children.
        bool Reaches(ViewOp o)
        {
            if (bundle is null) return true; // matter-wide
            if (o.IsGroup)
            {
                // A group row answers for itself or for any
                // child that reaches the bundle.
                if (o.Reach is ReachBundle b && b.BundleId == bundle.Id) return true;
                if (o.Reach is ReachSection s && s.BundleId == bundle.Id) return true;
                // Recursion covers nested groups, so a group deep in the tree still reaches
                // through any descendant.
                return m.ChildrenOf(o.Id).Any(Reaches);
            }
            // A plain operation reaches when its output lands in the bundle, or when it is
            // auto-scoped on a document that one of the bundle's entries uses.
            return m.OutputReach(bundle, o) || o.Scope == OperationScope.Auto && bundle.Entries.Any(e => e.DocumentId == o.DocumentId);
        }

        // Groups never involve an entry; only their children are tested row by row.
        bool Involves(ViewOp o)
        {
            if (entry is null || o.IsGroup) return false;
            // A bundle-scoped operation must sit in the entry's bundle and name the entry, or be
            // the addEntries batch that created it; any other operation must share the entry's
            // document and, unless document-scoped, the exact source version the entry uses.
            return o.Scope == OperationScope.Bundle
                ? o.BundleId == entryBundle!.Id && (
                    o.PayloadString("entryId") == entry.Id ||
                    o.PayloadString("nodeId") == entry.Id ||
                    // A grouped addEntries row carries no entryId; its
                    // identity is the batch it created.
                    (o.Kind == "addEntries" && undo.Created(o.Id).Contains(entry.Id)))
                : o.DocumentId == entry.DocumentId && (o.Scope == OperationScope.Document
                    ? true
                    : o.SourceVersion == m.VersionOf(entry));
        }

        // An operation id or group id in the query overrides the scope entirely; otherwise most
        // scopes list only top-level rows, those with no GroupId.
        bool Match(ViewOp o)
        {
            if (!string.IsNullOrEmpty(q.OperationId)) return o.Id == q.OperationId;
            if (!string.IsNullOrEmpty(q.GroupId)) return o.GroupId == q.GroupId;
            // At bundle scope a matter-scoped group also counts when all its children are
            // matter-scoped, which holds trivially for a group with no children.
            return scope switch {
                HistoryQueryScope.Document => o.DocumentId == q.DocumentId,
                HistoryQueryScope.Entry => Involves(o),
                HistoryQueryScope.Bundle => o.GroupId is null && (Reaches(o) || o.Scope == OperationScope.Matter &&
                                                                  (!o.IsGroup || m.ChildrenOf(o.Id).All(c => c.Scope == OperationScope.Matter))),
                _ => o.GroupId is null,
            };
        }

        // An operation approves when its last history step shipped it or its state is accepted,
        // wholly or in part.
        bool Approving(ViewOp o) =>
            (o.History.Count > 0 && o.History[^1].Transition == HistoryTransition.Shipped) ||
            m.State(o) is OperationState.Accepted or OperationState.AcceptedInPart;

        // The Operation kind admits every row; Approval admits approving rows and groups with an
        // approving direct child; a query asking only for Record admits no operation.
        bool KindOk(ViewOp o) => kinds.Contains(HistoryKind.Operation) ||
            kinds.Contains(HistoryKind.Approval) && (Approving(o) || m.ChildrenOf(o.Id).Any(Approving));

        // Searches the row's own history and then every descendant's, so a group matches an actor
        // who only touched a child.
        bool ActorIn(ViewOp o) => o.History.Any(h => h.Actor == q.Actor) || m.ChildrenOf(o.Id).Any(ActorIn);

        bool WhoOk(ViewOp o) => string.IsNullOrEmpty(q.Actor) || ActorIn(o);

        // Chains compare through their ChainKey, so two chain objects with equal keys count as the
        // same seat.
        bool SeatOk(ScopeRefDto chain) =>
            q.Chain is null || MatterChanges.ChainKey(chain) == MatterChanges.ChainKey(q.Chain);

        // Outside matter scope a record passes only when it sits on the matter or on the selected
        // bundle; the chain and actor filters then apply as for operations.
        bool RecordOk(HistoryEntryRecordDto r) =>
            (scope == HistoryQueryScope.Matter || r.Chain.Scope == OperationScope.Matter || r.Chain.BundleId == bundle?.Id) &&
            SeatOk(r.Chain) && (string.IsNullOrEmpty(q.Actor) || r.Actor == q.Actor);

        // A leaf's time is its last history step's At; a group's is the ordinally greatest among
        // its descendants; rows with no history give an empty string, which sorts after every real
        // time.
        string LatestAt(ViewOp? op)
        {
            if (op is null) return "";
            if (!op.IsGroup) return op.History.Count > 0 ? op.History[^1].At : "";
            return m.ChildrenOf(op.Id).Select(LatestAt)
                .Aggregate("", (a, b) => string.CompareOrdinal(a, b) > 0 ? a : b);
        }

        // Takes the highest TxId over all descendant leaves, counting a missing TxId or an empty
        // group as 0.
        int LatestTx(ViewOp g) =>
            m.ChildrenOf(g.Id)
                .Select(c => c.IsGroup ? LatestTx(c) : c.History.Count > 0 ? c.History[^1].TxId ?? 0 : 0)
                .DefaultIfEmpty(0)
                .Max();

        // Called only for rows that land on the returned page.
        HistoryEntryDto ToEntry(ViewOp o) => new HistoryEntryOperationDto {
            Chain = MatterChanges.ChainOf(o.Row),
            Target = Target(m, o),
            OperationId = o.Id,
            OpKind = ViewJson.Enum<OperationKind>(o.Kind),
            Params = DisplayParams(m, o),
            Origin = ViewJson.Enum<Origin>(o.Row.Origin),
            GroupId = o.GroupId,
            BatchId = o.BatchId,
            MarkId = o.MarkId,
            State = m.State(o),
            // A group lists its own records, not its children's undo/redo steps.
            Records = o.History
                .Where(h => !o.IsGroup || h.Transition is not (HistoryTransition.Undone or HistoryTransition.Redone))
                .Select(ToDto)
                .ToList(),
            Children = o.IsGroup ? m.ChildrenOf(o.Id).Count() : null,
            LatestTx = o.IsGroup ? LatestTx(o) : null,
            CanUndo = undo.CanUndo(o.Id),
            CanRedo = undo.CanRedo(o.Id),
        };

        // A group is history only when it has children or a covers payload.
        var changes = m.Ops
            .Where(o =>
                OperationKinds.Contains(o.Kind) &&
                (!o.IsGroup || m.ChildrenOf(o.Id).Any() || o.Payload["covers"] is not null) &&
                Match(o) && SeatOk(MatterChanges.ChainOf(o.Row)) && KindOk(o) && WhoOk(o));

        // Matter records and finals list only for the record kind, outside a
        // single operation or group, at bundle or matter scope.
        var withRecords = string.IsNullOrEmpty(q.OperationId) && string.IsNullOrEmpty(q.GroupId) &&
            kinds.Contains(HistoryKind.Record) && scope is HistoryQueryScope.Bundle or HistoryQueryScope.Matter;
        // Records come from matter records followed by each bundle's finals, each built as a DTO
        // before filtering.
        IEnumerable<HistoryEntryDto> records = !withRecords
            ? Array.Empty<HistoryEntryDto>()
            : m.Records.Select(r => RecordEntry(m, r))
                .Concat(m.Bundles.SelectMany(b => b.Finals.Select(f => FinalEntry(b, f))))
                .Where(RecordOk)
                .Cast<HistoryEntryDto>();

        // Newest first; among equal timestamps the later-listed row comes first.
        var compare = CultureInfo.InvariantCulture.CompareInfo;
        // Each row gets a Made index in listing order, operations first and then records; sorting
        // runs descending on At and then descending on Made, so two rows with equal At and Made 3
        // and 7 list 7 first; Paging then cuts by cursor and limit against the matter revision.
        var page = Paging.Page(
            changes.Select(o => (Op: (ViewOp?)o, Dto: (HistoryEntryDto?)null, At: LatestAt(o)))
                .Concat(records.Select(r => (Op: (ViewOp?)null, Dto: (HistoryEntryDto?)r, At: ((HistoryEntryRecordDto)r).At)))
                .Select((e, made) => (e.Op, e.Dto, Made: made, e.At))
                .Order(Comparer<(ViewOp? Op, HistoryEntryDto? Dto, int Made, string At)>.Create((a, b) =>
                {
                    var c = compare.Compare(b.At, a.At, CompareOptions.None);
                    return c == 0 ? b.Made.CompareTo(a.Made) : c;
                }))
                .ToList(),
            q.Cursor, q.Limit, m.Revision);

        // Record rows already carry their DTO; operation rows are converted here.
        return new Page<HistoryEntryDto> {
            Items = page.Items.Select(x => x.Dto ?? ToEntry(x.Op!)).ToList(),
            Total = page.Total,
            Next = page.Next,
            Revision = page.Revision,
        };
    }

    /// <summary>
    /// A missing TxId reads as 0 in the DTO.
    /// </summary>
    private static HistoryRecordDto ToDto(HistoryRecord h) => new() {
        Transition = h.Transition, Actor = h.Actor, At = h.At,
        TxId = h.TxId ?? 0, Criteria = h.Criteria,
        Amended = h.Amended is null ? null : new HistoryRecordAmendedDto { Before = h.Amended.Before, After = h.Amended.After },
        Carried = h.Carried, NotFor = h.NotFor, Note = h.Note,
    };

    /// <summary>
    /// Copies every field ToDto produces and adds the operation's id and kind, so a mark trail line
    /// names the operation that produced it.
    /// </summary>
    internal static MarkTrailRecordDto TrailRecord(HistoryRecord h, ViewOp op)
    {
        var rec = ToDto(h);
        return new() {
            Transition = rec.Transition, Actor = rec.Actor, At = rec.At,
            TxId = rec.TxId, Criteria = rec.Criteria, Amended = rec.Amended,
            Carried = rec.Carried, NotFor = rec.NotFor, Note = rec.Note,
            OperationId = op.Id,
            OpKind = ViewJson.Enum<OperationKind>(op.Kind),
        };
    }

    /// <summary>
    /// Empty bundle or document ids become null, and an entry id is reported only for bundle-scoped
    /// operations.
    /// </summary>
    private static HistoryTargetDto Target(ViewMatter m, ViewOp o)
    {
        // An op names its own bundle, else the bundle its reach names.
        var bundleId = o.BundleId ?? (o.Reach as ReachBundle)?.BundleId ?? (o.Reach as ReachSection)?.BundleId;
        var bundle = bundleId;
        var entryId = o.PayloadString("entryId") ?? o.PayloadString("nodeId");
        return new HistoryTargetDto {
            Scope = o.Scope,
            BundleId = string.IsNullOrEmpty(bundle) ? null : bundle,
            BundleName = string.IsNullOrEmpty(bundle) ? null : m.FindBundle(bundle)?.Name,
            DocumentId = string.IsNullOrEmpty(o.DocumentId) ? null : o.DocumentId,
            EntryId = o.Scope == OperationScope.Bundle && !string.IsNullOrEmpty(entryId) ? entryId : null,
            Page = o.Page,
        };
    }

    // Display params: the flattened payload plus the names of the documents,
    // bundles, sets, audiences, packs, reasons and criteria it refers to.
    internal static Dictionary<string, object?> DisplayParams(ViewMatter m, ViewOp o)
    {
        // Later assignments overwrite flattened keys, so for example a payload array's count under
        // "pages" or "title" gives way to the readable value set below.
        var p = FlattenPayload(o.Payload);
        var doc = m.Doc(o.DocumentId);
        if (doc is not null)
            p["document"] = doc.Title;
        if (o.Page is { } page)
            p["page"] = page;
        var bundle = m.FindBundle(o.BundleId);
        if (bundle is not null) p["bundle"] = bundle.Name;

        // A node removed with its contents kept reads by its summary.
        var id = TrailOf(o);
        // The keepContents check compares against true, so a missing or false flag falls through
        // to the branches below; "into" being present selects the section variant.
        if (o.Kind == "removeNode" && o.Payload["keepContents"]?.GetValue<bool>() == true)
        {
            p["title"] = o.Summary;
            p["variant"] = o.Payload.ContainsKey("into") ? "section" : "sectionStays";
        }
        else if (bundle is not null && id is not null &&
            ViewTree.Find(bundle.Root, id) is { } node)
            p["title"] = node is TreeSection s ? s.Title : m.EntryTitle(((TreeEntry)node).Entry);
        // A node no bundle still carries reads its title off the summary,
        // where that summary names something.
        else if (id is not null && !p.ContainsKey("title") && o.Summary is { Length: > 0 })
            p["title"] = o.Summary;

        // A node left without a title reads as untitled.
        else if (id is not null && !p.ContainsKey("title"))
            p["variant"] = "untitled";

        // A batch op exposes the rows it touched and their count.
        if (o.Payload["documentIds"] is JsonArray ids)
        {
            // Each document id reads as that document's title, falling back to the id itself.
            p["title"] = string.Join(", ", ids.Select(id => m.Doc((string)id!)?.Title ?? (string)id! ?? ""));
            p["count"] = ids.Count;
        }

        // Matter terms are listed by their raw ids.
        if (o.Kind == "addMatterTerms" && o.Payload["terms"] is JsonArray termIds)
            p["title"] = string.Join(", ", termIds.Select(t => (string)t!));

        if (o.IsGroup)
        {
            // A group normally counts its direct children; a group of an addSource counts the
            // documents listed by its first addEntries child instead.
            var children = m.ChildrenOf(o.Id).ToList();
            // An added source counts the documents it brought.
            p["count"] = o.PayloadString("of") == "addSource" &&
                children.FirstOrDefault(c => c.Kind == "addEntries")?.Payload["documentIds"] is JsonArray added
                    ? added.Count
                    : children.Count;
            // The covers object's property count becomes the covered figure.
            if (o.Payload["covers"] is JsonObject covers) p["covered"] = covers.Count;
        }

        // Replaces the flattened array count with range text such as "1-3, 5".
        if (o.Kind == "setPageSelection" && o.Payload["pages"] is JsonArray pages)
            p["pages"] = PageRanges([.. pages.Select(p => (int)p!)]);

        // Set and audience ids resolve through the matter view to display names.
        if (o.PayloadString("redactionSetId") is { } setId)
            p["set"] = m.SetDto(setId).Name;
        if (o.PayloadString("audienceId") is { } audId)
            p["audience"] = m.AudienceName(audId);
        // The raw pack id is shown when no rule pack matches it.
        if (o.Kind == "setRulePack" && o.PayloadString("rulePackId") is { } a)
            p["pack"] = RulePackName(m, a) ?? a;
        // A customise-in-place is framed against the bundle's pack.
        if (o.Kind == "customiseRulePack" && bundle is not null)
            p["pack"] = m.PackOf(bundle).Name;
        // The raw reason code is shown when no built-in name exists.
        if (o.PayloadString("reasonCode") is { } rc)
            p["reason"] = BuiltIns.ReasonName(rc) ?? rc;
        // Only a non-empty criterion on the operation's mark is labelled.
        if (m.MarkOf(o.MarkId)?.Criterion is { Length: > 0 } crit)
            p["criterion"] = BuiltIns.CriterionLabel(crit);

        return p;
    }

    /// <summary>
    /// Only bundle-scoped operations have a trail id: the first non-empty of entryId, nodeId and
    /// sectionId.
    /// </summary>
    private static string? TrailOf(ViewOp o) =>
        o.Scope == OperationScope.Bundle
            ? new[] { o.PayloadString("entryId"), o.PayloadString("nodeId"), o.PayloadString("sectionId") }
                  .FirstOrDefault(id => !string.IsNullOrEmpty(id))
            : null;

    private static string? RulePackName(ViewMatter m, string id)
    {
        // A pack id may carry an @version pin.
        var at = id.IndexOf('@', StringComparison.Ordinal);
        // For "p@2" the selector is "p" and the pin is "2"; a trailing "@" leaves an empty pin,
        // which matches any version.
        var selectorId = at < 0 ? id : id[..at];
        var pin = at < 0 ? null : id[(at + 1)..];
        // Returns null when no pack matches, leaving the caller to show the raw id.
        return m.RulePacks.FirstOrDefault(p => p.Id == selectorId && (string.IsNullOrEmpty(pin) || p.Version == pin))?.Name;
    }

    // Arrays flatten to their count, strings and booleans to text; other
    // values are carried as copied JSON.
    private static Dictionary<string, object?> FlattenPayload(JsonObject payload)
    {
        // Nested objects and null values match no case and are left out of the result.
        var p = new Dictionary<string, object?>(StringComparer.Ordinal);
        foreach (var (key, node) in payload)
        {
            switch (node)
            {
                case JsonArray arr:
                    p[key] = arr.Count;
                    break;
                // Numeric values fail the string and boolean tests and land in the cloned-JSON
                // case.
                case JsonValue v when v.TryGetValue<string>(out var s):
                    p[key] = s;
                    break;
                case JsonValue v when v.TryGetValue<bool>(out var b):
                    p[key] = b ? "true" : "false";
                    break;
                case JsonValue v:
                    p[key] = v.DeepClone();
                    break;
            }
        }
        return p;
    }

    // Consecutive pages join into ranges: 1, 2, 3, 5 reads "1-3, 5".
    private static string PageRanges(IReadOnlyList<int> pages)
    {
        // Runs are built in input order, and only a page exactly one above the previous run's end
        // extends it: 5, 4 stays "5, 4" and 2, 2 reads "2, 2".
        var runs = new List<(int First, int Last)>();
        foreach (var page in pages)
        {
            if (runs.Count > 0 && page == runs[^1].Last + 1)
                runs[^1] = (runs[^1].First, page);
            else
                runs.Add((page, page));
        }
        return string.Join(", ", runs.Select(r => r.First == r.Last
            ? r.First.ToString(CultureInfo.InvariantCulture)
            : r.First.ToString(CultureInfo.InvariantCulture) + "-" + r.Last.ToString(CultureInfo.InvariantCulture)));
    }

    /// <summary>
    /// A deleteBundle record is placed on the matter even when it names a bundle.
    /// </summary>
    private static HistoryEntryRecordDto RecordEntry(ViewMatter m, MatterRecord r)
    {
        var kind = ViewJson.Name<MatterRecordKind>(r.Kind);
        // A record without a bundle, or one that deleted its bundle, sits on the matter.
        var chain = string.IsNullOrEmpty(r.BundleId) || kind == "deleteBundle"
            ? new ScopeRefDto { Scope = OperationScope.Matter }
            : new ScopeRefDto { Scope = OperationScope.Bundle, BundleId = r.BundleId };
        var p = new Dictionary<string, object?>(StringComparer.Ordinal);
        // Record params are copied first, so destination, files and final below overwrite any
        // same-named keys; null params give an empty dictionary.
        foreach (var (key, value) in (IReadOnlyDictionary<string, object>?)r.Params ?? new Dictionary<string, object>())
            p[key] = value;
        p["destination"] = r.Destination ?? "";
        p["files"] = r.Files.Count;
        // Records without a final number show an empty string rather than null.
        p["final"] = r.FinalNumber is { } final ? final : (object)"";
        return new HistoryEntryRecordDto {
            Chain = chain,
            Target = new HistoryTargetDto {
                Scope = chain.Scope,
                BundleId = chain.BundleId,
                BundleName = chain.BundleId is null ? null : m.FindBundle(chain.BundleId)?.Name,
            },
            RecordId = r.Id,
            RecordKind = ViewJson.Enum<HistoryEntryRecordRecordKind>(kind),
            BundleId = r.BundleId,
            FinalNumber = r.FinalNumber,
            Files = r.Files.Select(f => new HistoryEntryFileDto {
                Name = f.Name, Sha256 = f.Sha256, FirstPage = f.FirstPage, LastPage = f.LastPage, DocumentId = f.DocumentId,
            }).ToList(),
            Recipients = r.Recipients,
            SentTo = m.SentTo(r),
            SentVia = r.SentVia,
            Status = r.Status,
            Arrived = r.Arrived,
            Actor = r.Actor,
            At = r.At,
            Params = p,
        };
    }

    /// <summary>
    /// Finals are not stored records, so their id is composed from bundle and number: bundle b1,
    /// final 3 gives "final-b1-3".
    /// </summary>
    private static HistoryEntryRecordDto FinalEntry(ViewBundle b, Final f) => new() {
        Chain = new ScopeRefDto { Scope = OperationScope.Bundle, BundleId = b.Id },
        Target = new HistoryTargetDto { Scope = OperationScope.Bundle, BundleId = b.Id, BundleName = b.Name },
        RecordId = "final-" + b.Id + "-" + f.Number.ToString(CultureInfo.InvariantCulture),
        RecordKind = HistoryEntryRecordRecordKind.Final,
        BundleId = b.Id,
        FinalNumber = f.Number,
        Files = f.Outputs.Select(o => new HistoryEntryFileDto { Name = o.FileName, Sha256 = o.Sha256 }).ToList(),
        Actor = f.FinalisedBy,
        At = f.FinalisedAt,
        Params = new Dictionary<string, object> { ["final"] = f.Number, ["files"] = f.Outputs.Count },
    };
}
