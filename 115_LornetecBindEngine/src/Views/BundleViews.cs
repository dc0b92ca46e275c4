/*
 * Builds the view DTOs for bundles: a summary list, and a flattened tree of section and entry rows
 * in which each row carries its allowed actions. Tree walks the bundle's section tree from depth 1
 * and emits one row per node. Entry rows get numbering labels, duplicate and newer-version flags
 * and source-check errors from the catalog. Action lists come from two fixed operation-kind arrays
 * passed through Act, which weighs bundle state, finalisation and the rule pack's change policy.
 * The finished rows go through the delta tracker, so the response carries changed rows and removed
 * ids rather than the whole tree.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lornetec.Bind.Engine.Views.Numbering;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Views;

internal static class BundleViews
{
    /// <summary>
    /// Actions listed on every section row, in this order. AddSection is granted outright in
    /// writable bundles; the others go through Act with the section id in the entry-id slot.
    /// </summary>
    private static readonly OperationKind[] SectionActionKinds =
    [
        OperationKind.MoveEntry,
        OperationKind.AddSection,
        OperationKind.SetSectionCharging,
        OperationKind.SetSectionNotional,
        OperationKind.SetSectionAmountToFollow,
        OperationKind.SetSectionApportionment,
        OperationKind.SetSectionBasisOfDemand,
    ];

    /// <summary>
    /// Actions evaluated through Act for each entry row; the array order is the order of the row's
    /// Actions list.
    /// </summary>
    private static readonly OperationKind[] EntryActionKinds =
    [
        OperationKind.MoveEntry,
        OperationKind.EditEntry,
        OperationKind.SetRowNote,
        OperationKind.SetRowOverride,
        OperationKind.SetRowOverlays,
        OperationKind.SetRowAudienceFilter,
        OperationKind.SetRowChargingOverride,
        OperationKind.SetRowAmountToFollowOverride,
        OperationKind.SetRowAmountToFollowExcluded,
        OperationKind.SetRowPageSelection,
        OperationKind.SetRowPinned,
        OperationKind.SetRowNoteOnIndex,
        OperationKind.FoldEntry,
        OperationKind.ExcludeEntry,
        OperationKind.SetEntryRemovalKind,
        OperationKind.UpdateSourceVersion,
        OperationKind.ReplaceEntry,
        OperationKind.IncludeOmittedAttachment,
        OperationKind.MergeEntryInto,
    ];

    /// <summary>
    /// One summary per bundle in m.Bundles order; LatestFinal stays null while the bundle has no
    /// final.
    /// </summary>
    public static IReadOnlyList<BundleSummaryDto> List(ViewMatter m) => m.Bundles.Select(b => new BundleSummaryDto
    {
        BundleId = b.Id,
        Name = b.Name,
        State = b.State,
        RevisionKind = b.RevisionKind,
        RulePackId = m.PackOf(b).Id,
        RulePackName = m.PackOf(b).Name,
        LatestFinal = b.Latest?.Number,
        PendingCount = m.HitCount(m.PendingInReach(b)),
        Audience = new BundleSummaryAudienceDto
        {
            Id = b.AudienceId,
            Name = m.AudienceName(b.AudienceId),
        },
        RedactedSinceFinal = m.RedactedSinceFinal(b),
    }).ToList();

    public static BundleTreeDto Tree(
        ViewMatter m,
        DeltaTracker deltas,
        BundleTreeRequest request,
        Func<string, int, PrepareChangedEvent>? preparation = null)
    {
        var b = m.Bundle(request.BundleId);
        var nb = m.NumberingOf(b);
        // Maps entry id to its numbering row; if an id appears twice, the later row wins.
        var @byEntry = new Dictionary<string, NumberingRowDto>();
        foreach (var r in nb.Rows) @byEntry[r.EntryId] = r;

        // Counts editable entries per document@version key. Two included entries of document "d1"
        // at version 3 give "d1@3" a count of 2, so both rows are flagged Duplicate.
        var editCount = new Dictionary<string, int>(StringComparer.Ordinal);
        foreach (var e in b.Entries.Where(x => x.DocumentId is not null && IsEditable(x)))
        {
            var key = EditKey(e.DocumentId, m.VersionOf(e));
            editCount[key] = editCount.GetValueOrDefault(key) + 1;
        }

        // Keeps only the last reported change per source, and only when that change carries an
        // error key; an error followed by a later clean change leaves no entry.
        var sourceCheck = CatalogViews.SourceChanges(m)
            .GroupBy(c => c.SourceId)
            .Select(g => g.Last())
            .Where(c => c.ErrorKey is not null)
            .ToDictionary(c => c.SourceId, c => c.ErrorKey!.Value, StringComparer.Ordinal);

        // Section actions are only evaluated for Open or Revision bundles; any other state denies
        // every section action as "archived" or "readOnly".
        bool openWithWrite = b.State is BundleState.Open or BundleState.Revision;
        var numbers = ViewTree.SectionNumbers(b.Root, m.PackOf(b).ChangePolicy);

        var rows = new List<BundleRowDto>();
        foreach (var (node, section, depth) in ViewTree.Walk(b.Root, 1))
        {
            // Children of the root report a null parent id.
            var parentId = ReferenceEquals(section, b.Root) ? null : section.Id;
            var index = IndexOf(section, node);
            if (node is TreeSection ts)
            {
                rows.Add(new BundleRowDto
                {
                    Kind = BundleRowKind.Section,
                    Id = ts.Id,
                    ParentId = parentId,
                    Index = index,
                    Depth = depth,
                    Title = ts.Title,
                    Label = "",
                    Number = numbers.GetValueOrDefault(ts.Id),
                    Party = ts.Party,
                    Actions = SectionActionKinds.Select(kind => !openWithWrite
                        ? new AllowedActionDto
                        {
                            Kind = kind,
                            Allowed = false,
                            ReasonKey = b.State == BundleState.Archived ? "archived" : "readOnly",
                        }
                        : kind == OperationKind.AddSection
                            ? new AllowedActionDto { Kind = kind, Allowed = true }
                            : Act(kind, ts.Id, b, nb, m)).ToList(),
                });
                continue;
            }

            // Any node that is not a section is taken as an entry.
            var e = ((TreeEntry)node).Entry;
            var doc = m.Doc(e.DocumentId!);
            var sv = m.VersionOf(e);
            // Highest version of the document, or 0 when the document is unknown or has no
            // versions; versions 1, 2 and 4 give 4.
            var latestDoc = Math.Max(0, doc?.Versions.Select(v => v.Version).DefaultIfEmpty(0).Max() ?? 0);
            // EntryLabel receives null when the entry has no numbering row.
            var (label, previous, status) = TreeNumbering.EntryLabel(@byEntry.GetValueOrDefault(e.Id));
            // Optional flags below are set to true or left null, never false. PageCount prefers
            // the page selection size and falls back to the source version's page count, or null
            // without a document. NewerInBundle needs both a newer version and an editable entry
            // of the same document at that latest version.
            rows.Add(new BundleRowDto
            {
                Kind = BundleRowKind.Entry,
                Id = e.Id,
                ParentId = parentId,
                Index = index,
                Depth = depth,
                Title = m.EntryTitle(e),
                TitleOverridden = e.Title is { Length: > 0 } && doc != null && e.Title != doc.Title,
                Label = label,
                Previous = previous,
                Status = status,
                EntryState = e.State,
                RemovalKind = e.RemovalKind,
                DocumentId = e.DocumentId,
                SourceVersion = sv,
                Pinned = e.Pinned,
                AddedForFinal = e.AddedForFinal,
                PageSelection = e.PageSelection,
                PageCount = e.PageSelection?.Count ?? (doc is null ? default(int?) : ViewMatter.VersionPages(doc, e.SourceVersion)),
                ExcludedReason = e.ExcludedReason,
                Preparation = e.DocumentId is { } d && sv is { } s ? LibraryViews.PreparationOf(preparation?.Invoke(d, s)) : null,
                Duplicate = IsEditable(e) && editCount.GetValueOrDefault(EditKey(e.DocumentId, sv)) > 1 ? true : null,
                NewerVersion = sv is { } v && latestDoc > v ? latestDoc : null,
                NewerInBundle = sv is { } w && latestDoc > w
                    && editCount.ContainsKey(EditKey(e.DocumentId, latestDoc)) ? true : null,
                MissingAtSource = doc?.MissingAtSource,
                SourceCheck = doc?.SourceId is { } src && sourceCheck.TryGetValue(src, out var error)
                    ? new BundleRowSourceCheckDto { SourceId = src, ErrorKey = error }
                    : null,
                Party = e.Party,
                Note = e.Note is { } note ? new BundleRowNoteDto { Text = note.Text, PrintOnIndex = note.PrintOnIndex } : null,
                Actions = EntryActionKinds.Select(kind => Act(kind, e.Id, b, nb, m)).ToList(),
            });
        }

        // Rows are keyed by Id under a per-bundle key and compared against request.Since; the two
        // results fill Rows and RemovedIds.
        var (changed, removed) = deltas.Delta(
            $"tree:{b.Id}", m.Revision, rows, r => r.Id, request.Since);

        var latest = b.Latest;
        // ForFinal is the next final number, latest plus one or 1 when none exists, and is null
        // for archived or read-only bundles. Unsearched is true only when no find run's reach
        // covers this bundle.
        return new BundleTreeDto
        {
            Revision = m.Revision,
            BundleId = b.Id,
            State = b.State,
            RevisionKind = b.RevisionKind,
            ForFinal = b.State is BundleState.Archived or BundleState.ReadOnly ? null : (latest?.Number ?? 0) + 1,
            PendingCount = m.HitCount(m.PendingInReach(b)),
            Unsearched = m.FindRuns().Any(r => m.ReachIncludes(r.Request.Reach, new ReachBundle { BundleId = b.Id })) ? null : true,
            Rederiving = m.RederivingInReach(b).Count > 0 ? true : null,
            TotalPages = nb.TotalPages,
            LatestFinal = latest is null ? null : ViewMatter.FinaliseResult(b, latest),
            Audience = new BundleTreeAudienceDto
            {
                Id = b.AudienceId,
                Name = m.AudienceName(b.AudienceId),
            },
            RedactedSinceFinal = m.RedactedSinceFinal(b),
            RevisionChanges = b.State is BundleState.Revision
                ? new BundleTreeRevisionChangesDto
                {
                    Added = nb.Rows.Count(r => r.Status == NumberingRowStatus.Added),
                    Removed = nb.Rows.Count(r =>
                        BundleNumbering.RemovedStatuses.Contains(r.Status)
                        && !RemovedBeforeFinal(m, b, r.EntryId)),
                }
                : null,
            Rows = changed,
            RemovedIds = removed,
        };
    }

    /// <summary>
    /// Finds the last applied setEntryState operation for this entry in this bundle; with none, the
    /// removal is not treated as before the final.
    /// </summary>
    private static bool RemovedBeforeFinal(ViewMatter m, ViewBundle b, string entryId)
    {
        var op = m.Ops.LastOrDefault(o => o.BundleId == b.Id && o.Kind == "setEntryState"
            && o.PayloadString("entryId") == entryId && m.State(o) == OperationState.Applied);
        return op is not null && m.BeforeFinal(op);
    }

    /// <summary>
    /// Matches by reference, so an equal but distinct node is not found; returns -1 when absent.
    /// </summary>
    private static int IndexOf(TreeSection section, TreeNode node)
    {
        for (var i = 0; i < section.Children.Count; i++)
            if (ReferenceEquals(section.Children[i], node)) return i;
        return -1;
    }

    /// <summary>
    /// Excluded and folded entries count as not editable, so they never cause duplicate flags.
    /// </summary>
    private static bool IsEditable(Entry e) => e.State is not (EntryState.Excluded or EntryState.Folded);

    /// <summary>
    /// Produces keys such as "d1@3"; a missing document or version becomes "undefined", so two such
    /// entries share "undefined@undefined". The invariant culture keeps the digits independent of
    /// locale.
    /// </summary>
    private static string EditKey(string? documentId, int? version) =>
        $"{documentId ?? "undefined"}@{version?.ToString(CultureInfo.InvariantCulture) ?? "undefined"}";

    /// <summary>
    /// Also called for section rows: entry lookup then yields null, while Find may still return the
    /// section node, whose entries decide inFinal.
    /// </summary>
    private static AllowedActionDto Act(
        OperationKind kind, string entryId, ViewBundle b, NumberingDto nb, ViewMatter m)
    {
        AllowedActionDto Denied(string reasonKey, Dictionary<string, object?>? parameters = null) => new()
        {
            Kind = kind,
            Allowed = false,
            ReasonKey = reasonKey,
            Params = parameters,
        };
        AllowedActionDto Sure(string? @as = null) => new() { Kind = kind, As = @as, Allowed = true };

        // State checks come first, so read-only and archived bundles deny every kind before any
        // policy is consulted.
        if (b.State == BundleState.ReadOnly) return Denied("readOnly");
        if (b.State == BundleState.Archived) return Denied("archived");

        var pack = m.PackOf(b);
        var entry = ViewTree.FindEntry(b.Root, entryId);
        var node = ViewTree.Find(b.Root, entryId);
        // True when any entry under the node, or the entry itself, counts as finalised for this
        // bundle.
        bool inFinal = node is not null && ViewTree.EntriesOf(node).Any(e => ViewMatter.FinalisedEntry(b, e));
        bool amend = b.State == BundleState.Revision && b.RevisionKind == RevisionKind.Amendment;
        var doc = entry is null ? null : m.Doc(entry.DocumentId);
        var pack2 = new Dictionary<string, object?> { ["pack"] = pack.Name };

        switch (kind)
        {
            case OperationKind.MoveEntry:
                // Moving finalised content is blocked only inside amendment revisions.
                return amend && inFinal ? Denied("moveFinalised") : Sure();
            case OperationKind.FoldEntry:
                // Folding finalised content in an amendment is allowed when the pack renumbers on
                // continuation.
                return amend && inFinal && !pack.ChangePolicy.RenumberOnContinuation
                    ? Denied("moveFinalised")
                    : Sure();
            case OperationKind.MergeEntryInto:
                return amend && inFinal ? Denied("removeFinalised") : Sure();
            case OperationKind.ExcludeEntry:
                // An entry already excluded or folded is offered the reverse action, as "include".
                if (entry?.State is EntryState.Excluded or EntryState.Folded) return Sure("include");
                var forbidden = RemovalPolicy.RemovalActionFor(b.State, b.RevisionKind, m.NumberingPackOf(b), nb, entryId);
                // RemovalPolicy picks how removal would be applied; when it is Forbidden, the
                // denial carries the pack name and still reports As = "remove".
                return forbidden != RemovalAction.Forbidden ? Sure(RemovalPolicy.RemovalAs(forbidden)) : Denied("excludeForbidden", pack2) with { As = "remove" };
            case OperationKind.UpdateSourceVersion:
            {
                // Needs a Revision bundle and a document version above the entry's own. An entry
                // at version 2 whose document reaches 3 is allowed in an amendment but denied as
                // "versionInPlace" in a NewVersion revision.
                var latest = Math.Max(0, doc?.Versions.Select(v => v.Version).DefaultIfEmpty(0).Max() ?? 0);
                if (b.State != BundleState.Revision || entry is null || latest <= (m.VersionOf(entry) ?? 0))
                    return Denied("noNewerVersion");
                return b.RevisionKind != RevisionKind.NewVersion ? Sure() : Denied("versionInPlace");
            }
            case OperationKind.ReplaceEntry:
                // Replacement is denied only for finalised content outside NewVersion revisions,
                // and in amendments only when the pack disables it. A finalised entry in an Open
                // bundle is therefore denied.
                return inFinal && b.RevisionKind != RevisionKind.NewVersion
                    && (!amend || pack.ChangePolicy.Replacement == ChangePolicyReplacement.Disabled)
                    ? Denied("replacementForbidden", pack2) : Sure();

            // Remaining kinds, such as row settings and section settings, are allowed once the
            // state checks pass.
            default:
                return Sure();
        }
    }
}
