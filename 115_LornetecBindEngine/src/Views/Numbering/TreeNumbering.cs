
namespace Lornetec.Bind.Engine.Views.Numbering;

using Types;

/// <summary>
/// Numbering of a bundle's authored tree against its pack: the live preview, and a final's
/// numbering read from its frozen rows.
/// </summary>
internal static class TreeNumbering
{
    /// <summary>The bundle-wide preview over the live tree and the bound pack. Once a final exists,
    /// the latest final's numbering; a bundle in revision numbers its live tree over it, other
    /// revision kinds on the continuation view of the pack.</summary>
    public static NumberingDto NumberingOf(NumberingLibrary library, NumberingBundle bundle, NumberingPack pack,
        IReadOnlyDictionary<int, NumberingDto>? keptFinalNumbering = null,
        Func<NumberingDto, (int Pages, int Colophon)?>? measured = null)
    {
        // The latest final is the last one in the list.
        var priorFinal = bundle.Finals.Count > 0 ? bundle.Finals[^1] : null;
        if (priorFinal is null)
        {
            return BundleNumbering.NumberBundle(library, bundle.Id, bundle.Root, pack, null, bundle.Starts, measured);
        }
        // Computed even when revising, because the revision preview numbers over it.
        var finalised = FinalisedNumbering(library, bundle, pack, priorFinal, keptFinalNumbering);
        if (bundle.State != BundleState.Revising)
        {
            return finalised;
        }
        // An amendment keeps the pack as bound. Any other revision kind forces renumbering on
        // continuation.
        return BundleNumbering.NumberBundle(library, bundle.Id, bundle.Root,
            bundle.RevisionKind == RevisionKind.Amendment ? pack : ContinuationView(pack),
            finalised, bundle.Starts, measured);
    }

    /// <summary>A final's numbering: the kept numbering where one is given, else its frozen
    /// snapshot rows, else the tree as it stood at that final numbered live.</summary>
    public static NumberingDto FinalisedNumbering(NumberingLibrary library, NumberingBundle bundle,
        NumberingPack pack, BundleFinal final,
        IReadOnlyDictionary<int, NumberingDto>? keptFinalNumbering = null)
    {
        // Kept numberings are keyed by final number; a final with no kept entry falls through to
        // its snapshot.
        if (keptFinalNumbering is not null && keptFinalNumbering.GetValueOrDefault(final.Number) is { } kept)
        {
            return kept;
        }
        if (final.NumberingSnapshot.Count > 0)
        {
            // The live tree only supplies titles. A snapshot row whose entry has left the tree
            // shows its entry id instead.
            var entries = BundleNumbering.Flatten(bundle.Root, pack.ChangePolicy)
                .Select(f => f.Entry).ToList();
            var rows = final.NumberingSnapshot.Select(r =>
            {
                var entry = entries.FirstOrDefault(e => e.Id == r.EntryId);
                return new NumberingRowDto
                {
                    EntryId = r.EntryId,
                    Title = entry is not null
                        ? entry.Title ?? library.Find(entry.DocumentId)?.Title ?? ""
                        : r.EntryId,
                    Label = r.Label,
                    PageCount = r.PageCount,
                    Status = r.Excluded ? NumberingRowStatus.Excluded : NumberingRowStatus.Unchanged
                };
            }).ToList();
            // The final's own cover count overrides the pack's. For example, 120 pages, 2 cover
            // and 110 in rows leave 8 index pages; the count is clamped at 0.
            var coverPages = final.CoverPages ?? pack.CoverPages;
            // The remainder over the displayed rows, so the totals add exactly.
            return new NumberingDto
            {
                BundleId = bundle.Id, CoverPages = coverPages,
                IndexPages = Math.Max(0, final.PageCount - coverPages - rows.Sum(r => r.PageCount)),
                TotalPages = final.PageCount,
                Rows = rows
            };
        }
        // With no snapshot, the tree is rebuilt as at that final: an entry without AddedForFinal
        // counts as added for final 1, later ones are dropped before the removed check, and
        // removed ones return as included. Starts and measurement are not applied.
        return BundleNumbering.NumberBundle(library, bundle.Id, SingleFinal(bundle.Root, final.Number),
            pack, null, null, null);
    }

    /// <summary>A preview as it stands at a final: every row unchanged unless excluded, with no
    /// previous labels and no revision.</summary>
    public static NumberingDto KeptAtFinal(NumberingDto preview) =>
        preview with
        {
            Rows = preview.Rows.Select(r => r with
            {
                Status = r.Status == NumberingRowStatus.Excluded
                    ? NumberingRowStatus.Excluded : NumberingRowStatus.Unchanged,
                Previous = null
            }).ToList(),
            Revision = null
        };

    /// <summary>A row's label, previous label and status for display; an unchanged or missing
    /// row has no status.</summary>
    public static (string Label, string? Previous, NumberingRowStatus? Status) EntryLabel(
        NumberingRowDto? row) =>
        (Label: row?.Label ?? "", Previous: row?.Previous,
            Status: row is null or { Status: NumberingRowStatus.Unchanged } ? null : row.Status);

    /// <summary>The pack with renumbering on continuation switched on.</summary>
    private static NumberingPack ContinuationView(NumberingPack pack) =>
        pack with { ChangePolicy = pack.ChangePolicy with { RenumberOnContinuation = true } };

    /// <summary>The tree as it stood at a final: entries added for later finals dropped and
    /// removed entries included again.</summary>
    private static BundleSection SingleFinal(BundleSection section, int finalNumber) =>
        section with
        {
            Children = section.Children.SelectMany<BundleNode, BundleNode>(child => child switch
            {
                BundleSection s => [SingleFinal(s, finalNumber)],
                BundleEntry e when (e.AddedForFinal ?? 1) > finalNumber =>
                    Array.Empty<BundleNode>(),
                BundleEntry { State: EntryState.Removed } e
                    => [e with { State = EntryState.Included, RemovalKind = null }],
                _ => [child]
            }).ToList()
        };
}
