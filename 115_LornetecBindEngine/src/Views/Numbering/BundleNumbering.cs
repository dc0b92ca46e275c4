/*
 * Numbers the entries of a bundle. Flatten turns the section tree into an ordered list of entries,
 * each with a section number and an inherited party. Number walks that list and gives each entry a
 * page label or series identifiers, optional sub-letters, a status and pointers, and returns a
 * NumberingDto. When a previous numbering is passed, its rows are matched to entries by id and are
 * kept, used to seed counters, or compared to mark changes. NumberBundle runs up to three Number
 * passes, so the index page count used for page offsets matches the index those rows produce or a
 * caller's measurement.
 */
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Views.Numbering;

/// <summary>Computes identifiers, pages and pointers for a bundle from its tree and its pack.</summary>
internal static class BundleNumbering
{
    /// <summary>
    /// The three removed statuses; Filler is deliberately not among them.
    /// </summary>
    public static readonly IReadOnlySet<NumberingRowStatus> RemovedStatuses =
        new HashSet<NumberingRowStatus> {NumberingRowStatus.RemovedBefore, NumberingRowStatus.RemovedCurrent, NumberingRowStatus.RemovedLater};

    /// <summary>
    /// Series of these kinds consume one number per page and label a range; every other kind
    /// consumes one number per entry. Sub-letters are never given to these kinds.
    /// </summary>
    private static readonly IdentifierSeriesKind[] VolumeKinds = {IdentifierSeriesKind.ChapterNumber, IdentifierSeriesKind.ARevision};

    /// <summary>
    /// Maps a removal kind to its row status and throws for any value not listed.
    /// </summary>
    private static NumberingRowStatus RemovalStatus(RemovalKind kind) => kind switch
    {
        RemovalKind.RemovedCurrent => NumberingRowStatus.RemovedCurrent,
        RemovalKind.RemovedBefore => NumberingRowStatus.RemovedBefore,
        RemovalKind.RemovedLater => NumberingRowStatus.RemovedLater,
        RemovalKind.Filler => NumberingRowStatus.Filler,
        _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, null)
    };

    /// <summary>
    /// A default instance has a null Entry, which the placeholder-pointer pass relies on to detect
    /// 'no filler found'.
    /// </summary>
    internal readonly record struct FlatEntry(
        BundleEntry Entry,
        string Section,
        string? Party);

    /// <summary>
    /// Orders entries as they appear under the root, with one level of nesting. Only BundleEntry
    /// children of a top-level section are taken, so deeper sections are skipped.
    /// </summary>
    internal static List<FlatEntry> Flatten(
        BundleSection root,
        ChangePolicy policy
    )
    {
        var list = new List<FlatEntry>();
        for (var i = 0; i < root.Children.Count; i++)
        {
            // The number comes from the child's position, so a child of any other type still
            // consumes a section number. For example, the third child gets section 3.
            var section = ViewTree.SectionNumber(i + 1, policy);
            switch (root.Children[i])
            {
                case BundleSection t:
                    // Party precedence is entry, then section, then root, so an entry without a
                    // party inherits from its enclosing section.
                    list.AddRange(t.Children.OfType<BundleEntry>().Select(e => new FlatEntry(e, section, e.Party ?? t.Party ?? root.Party)));
                    break;
                case BundleEntry e:
                    list.Add(new FlatEntry(e, section, e.Party ?? root.Party));
                    break;
            }
        }

        return list;
    }

    /// <summary>
    /// Added entries count as one placeholder page, and entries removed before or later count as
    /// none. Otherwise an explicit page selection wins, then the document's page count for the
    /// source version, with 0 when the document is not in the library.
    /// </summary>
    private static int PageCount(NumberingLibrary library, BundleEntry e)
    {
        switch (e.State)
        {
            case EntryState.Added:
                return 1;
            case EntryState.RemovedBefore:
            case EntryState.RemovedLater:
                return 0;
        }

        if (e.PageSelection is { } a)
        {
            return a.Count;
        }

        NumberingDocument? b = library.Find(e.DocumentId);
        return b == null ? 0 : b.Pages(e.SourceVersion);
    }

    /// <summary>
    /// Falls back from the entry's own title to the library document's title, and finally to the
    /// entry id, so the result is never null.
    /// </summary>
    private static string Title(NumberingLibrary library, BundleEntry entry) =>
        entry.Title ?? library.Find(entry.DocumentId)?.Title ?? entry.Id;

    /// <summary>Case-insensitive and locale-free comparison of two non-empty party ids.</summary>
    private static bool Same(
        string? a,
        string? b
    ) => !string.IsNullOrEmpty(a) &&
         !string.IsNullOrEmpty(b) &&
         string.Equals(a.ToLowerInvariant(), b.ToLowerInvariant(), StringComparison.Ordinal);

    /// <summary>
    /// Under StartNewSeries the pack's second series (index 1) is left out of normal numbering,
    /// because Number reserves that series as the revision series for continuations.
    /// </summary>
    private static List<IdentifierSeries> SeriesFor(
        NumberingPack pack
    ) => pack.IdentifierSeries.Where(
                 (a, i) => pack.ChangePolicy.Continuations != ChangePolicyContinuations.StartNewSeries || i != 1
             )
             .ToList();

    /// <summary>
    /// Non-party series always apply. A party-scoped series with no fixed party applies to any
    /// entry that has a party. One with a fixed party applies only when Same matches the entry's
    /// party.
    /// </summary>
    private static List<IdentifierSeries> SeriesForParty(
        List<IdentifierSeries> series,
        string? party
    ) => series.Where(s => s.Scope != IdentifierSeriesScope.Party || (string.IsNullOrEmpty(s.Party) ? !string.IsNullOrEmpty(party) : Same(s.Party, party)))
               .ToList();

    /// <summary>
    /// Decodes a row's identifiers. Stored identifiers are returned as they are. Number does not
    /// store the list when AssignNew yields a single identifier, so here that one identifier is
    /// rebuilt from the row label and the first series applying to the party. Otherwise the result
    /// is empty.
    /// </summary>
    private static IReadOnlyList<NumberingRowIdentifierDto> IdentifierRows(
        NumberingPack pack,
        NumberingRowDto row,
        string? party
    )
    {
        if (row.Identifiers != null)
        {
            return row.Identifiers;
        }

        string? series = SeriesForParty(SeriesFor(pack), party).FirstOrDefault()?.Id;
        return (pack.ChangePolicy.Numbering == ChangePolicyNumbering.AssignNew) && !string.IsNullOrEmpty(row.Label) && !string.IsNullOrEmpty(series) ?
            new[] {new NumberingRowIdentifierDto {SeriesId = series, Label = row.Label,},} :
            Array.Empty<NumberingRowIdentifierDto>();
    }

    /// <summary>Every (entry, series, label) carried by the given numbering — one place that knows the row shape.</summary>
    public static IReadOnlyList<(string Entry, string Series, string Label)> IdentifiersOf(
        BundleSection root,
        NumberingPack pack,
        NumberingDto numbering
    )
    {
        // Entry id to inherited party; a duplicate id keeps the last one seen. Rows whose entry is
        // no longer in the tree get a null party.
        var parties = new Dictionary<string, string?>();
        foreach (FlatEntry f in Flatten(root, pack.ChangePolicy))
        {
            parties[f.Entry.Id] = f.Party;
        }

        return numbering.Rows.SelectMany(row => IdentifierRows(pack, row, parties.GetValueOrDefault(row.EntryId)).Select(v => (row.EntryId, v.SeriesId, v.Label))).ToList();
    }

    /// <summary>
    /// A party-scoped series without a fixed party keeps a separate counter per party. For example,
    /// series EX with party "Claimant" uses key "EX:claimant", and a null party shares one fallback
    /// key. Every other series uses its id, so all parties draw from one counter.
    /// </summary>
    private static string Key(
        IdentifierSeries series,
        string? party
    ) => series.Scope == IdentifierSeriesScope.Party && string.IsNullOrEmpty(series.Party) ? series.Id + ":" + (party?.ToLowerInvariant() ?? "undefined") : series.Id;

    /// <summary>Entries whose party the pack's party-scoped series do not cover.</summary>
    public static IReadOnlyList<BundleEntry> PartyMissing(
        BundleSection root,
        NumberingPack pack
    )
    {
        // Only relevant under AssignNew with at least one party-scoped series. It lists original
        // or added entries that end up with no applicable series at all.
        var packSeries = SeriesFor(pack);
        return
            pack.ChangePolicy.Numbering != ChangePolicyNumbering.AssignNew || !packSeries.Any(s => s.Scope == IdentifierSeriesScope.Party)
                ? Array.Empty<BundleEntry>()
                : Flatten(root, pack.ChangePolicy)
                  .Where(f => f.Entry.State is EntryState.Original or EntryState.Added && SeriesForParty(packSeries, f.Party).Count == 0)
                  .Select(f => f.Entry)
                  .ToList();
    }

    /// <summary>
    /// The cover count is taken from the pack. The index page count is the number of items
    /// IndexLayout.LinesPerPage returns for these rows.
    /// </summary>
    public static (int Total, int Lines) FrontMatterPages(
        NumberingLibrary library,
        NumberingPack pack,
        BundleSection root,
        IReadOnlyList<NumberingRowDto> rows
    ) => (pack.CoverPages, IndexLayout.LinesPerPage(library, pack, root, rows).Count);

    /// <summary>
    /// Number a bundle, continuing from its previous numbering when one is given. A continuation that keeps
    /// its labels is returned as is; otherwise the front matter is measured and the bundle numbered again
    /// when the cover or index page counts differ.
    /// </summary>
    public static NumberingDto NumberBundle(
        NumberingLibrary library,
        string bundleId,
        BundleSection root,
        NumberingPack pack,
        NumberingDto? previous = null,
        IReadOnlyList<SeriesStart>? starts = null,
        Func<NumberingDto, (int Cover, int Lines)?>? measured = null
    )
    {
        // The first pass uses the pack's cover count and an index of one page (or none), which is
        // only an estimate.
        NumberingDto isolated = Number(library, bundleId, root, pack, previous, starts);
        // A continuation that does not renumber keeps its previous cover and index inside Number,
        // so measuring front matter would change nothing.
        if (previous != null && !pack.ChangePolicy.RenumberOnContinuation)
        {
            return isolated;
        }

        (int cover, int lines) = FrontMatterPages(library, pack, root, isolated.Rows);
        // The cover estimate already equals the pack value, so only the index page count can
        // differ. A mismatch triggers one more pass, because page labels under ContinueSequence
        // start after cover plus index.
        NumberingDto computed = lines == isolated.IndexPages ? isolated : Number(library, bundleId, root, pack, previous, starts, (cover, lines));
        (int Cover, int Lines)? m = measured?.Invoke(computed);
        // A caller's measurement of the rendered result overrides the computed one. Only one extra
        // pass follows, with no loop until the counts settle.
        return m is {} meas && (meas.Cover != computed.CoverPages || meas.Lines != computed.IndexPages)
            ? Number(library, bundleId, root, pack, previous, starts, meas)
            : computed;
    }

    private static NumberingDto Number(
        NumberingLibrary library,
        string bundleId,
        BundleSection root,
        NumberingPack pack,
        NumberingDto? previous = null,
        IReadOnlyList<SeriesStart>? starts = null,
        (int Cover, int Lines)? frontMatter = null
    )
    {
        // Counter state for this pass. nextNumbers holds the next value per series key.
        // currentNumbers holds the last number of the most recent previously numbered entry per
        // key, as the base for sub-letters. subCounts holds how many letters each key#number has
        // handed out.
        starts ??= Array.Empty<SeriesStart>();
        var policy = pack.ChangePolicy;
        NumberingDto? prev = previous;
        var assignNew = policy.Numbering == ChangePolicyNumbering.AssignNew;
        var series = SeriesFor(pack);
        // The revision series is active only when continuing under StartNewSeries; SeriesFor has
        // already removed it from the normal series.
        IdentifierSeries? revisionSeries =
            prev != null && policy.Continuations == ChangePolicyContinuations.StartNewSeries ? pack.IdentifierSeries.ElementAtOrDefault(1) : null;
        // Previous rows by entry id; a duplicate id keeps the last row.
        var previousRows = new Dictionary<string, NumberingRowDto>();
        foreach (NumberingRowDto r in prev?.Rows ?? Array.Empty<NumberingRowDto>())
        {
            previousRows[r.EntryId] = r;
        }

        var flat = Flatten(root, policy);
        // Chapter scope numbers pages per section, except under AssignNew, where series
        // identifiers take precedence.
        var numberThisSection = !assignNew && policy.NumberingScope == ChangePolicyNumberingScope.Chapter;
        var separator = ViewTree.SectionSeparator(policy);
        // True when continuing without renumbering: previous labels are kept and new entries are
        // fitted around them.
        var renumberFull = prev != null && !policy.RenumberOnContinuation;

        Dictionary<string, long> nextNumbers = new();
        Dictionary<string, long> currentNumbers = new();
        Dictionary<string, int> subCounts = new();

        // The pack start of a series for a party, if there is one.
        SeriesStart? StartOf(
            IdentifierSeries s,
            string? party
        ) => starts.FirstOrDefault(x => x.SeriesId == s.Id && (string.IsNullOrEmpty(x.Party) || Same(x.Party, party)));

        IdentifierSeries? SeriesById(string id) => series.FirstOrDefault(x => x.Id == id);

        // A formatter for labels of a series — prefix and submission from the pack start, volume from the entry.
        Func<long, string> Format(
            IdentifierSeries s,
            string? party,
            BundleEntry entry,
            string? sub = null
        )
        {
            // Matches the first pack start for this series that has no party or the same party.
            // The prefix and submission come from it, and the volume comes from the entry's
            // AddedForFinal, defaulting to 1.
            SeriesStart? st = StartOf(s, party);
            return n => Identifiers.FormatIdentifier(
                Identifiers.PatternWithPrefix(s.Pattern, st?.Prefix),
                n,
                new() {Party = Identifiers.PartyPrefix(party), Submission = st?.Submission, Volume = entry.AddedForFinal ?? 1, Sub = sub}
            );
        }

        // The next label of a series; volume kinds label a range of count numbers.
        string Next(
            IdentifierSeries s,
            string? party,
            BundleEntry entry,
            int count
        )
        {
            // Zero-page entries consume no number.
            if (count <= 0)
            {
                return "";
            }

            var key = Key(s, party);

            // A carried value wins; otherwise the pack start, else 1.
            long next = nextNumbers.TryGetValue(key, out var carried) ? carried : StartOf(s, party)?.Start ?? 1;
            var inRange = VolumeKinds.Contains(s.Kind);
            nextNumbers[key] = next + (inRange ? count : 1);
            return inRange ? Identifiers.Span(next, count, Format(s, party, entry)) : Format(s, party, entry)(next);
        }

        // A lettered sub-identifier after the current number, when the series allows them.
        string? Sub(
            IdentifierSeries s,
            string? party,
            BundleEntry entry
        )
        {
            var key = Key(s, party);
            // Letters are given only for allowed, non-volume series, and only once a current
            // number is known from an earlier carried row.
            if (s.SubIdentifiers != IdentifierSeriesSubIdentifiers.Allow || VolumeKinds.Contains(s.Kind) || !currentNumbers.TryGetValue(key, out var n))
            {
                return null;
            }

            // Letters count per key and number. After a carried entry numbered 12, successive
            // inserts get Letters(1), Letters(2), … in lower case, formatted with number 12.
            var handoff = key + "#" + Identifiers.Invariant(n);
            var idx = subCounts.GetValueOrDefault(handoff) + 1;
            subCounts[handoff] = idx;
            return Format(s, party, entry, Identifiers.Letters(idx).ToLowerInvariant())(n);
        }

        string RevisionLabel(long n) => Identifiers.FormatIdentifier(revisionSeries!.Pattern, n, null);

        int cover, index;
        // A fresh numbering uses the measured front matter or the estimate. A continuation without
        // renumbering keeps the previous cover and index counts.
        if (!renumberFull)
        {
            (cover, index) = frontMatter ?? (pack.CoverPages, pack.HasIndex ? 1 : 0);
        }
        else
        {
            cover = prev!.CoverPages;
            index = prev.IndexPages;
        }

        // For example, 2 cover pages and 1 index page make page numbering start at 4 under
        // ContinueSequence; otherwise it starts at 1.
        var firstPage = policy.NumberingStart == ChangePolicyNumberingStart.ContinueSequence ? cover + index + 1 : 1;

        // Seeds each series counter past the highest number carried by any previous row. For
        // example, carried labels numbered 3 and 7 make the next new number 8, whatever their
        // order.
        if (renumberFull)
        {
            foreach (var (entry, _, party) in flat)
            {
                if (!previousRows.TryGetValue(entry.Id, out var row))
                {
                    continue;
                }

                foreach (NumberingRowIdentifierDto v in IdentifierRows(pack, row, party))
                {
                    IdentifierSeries? s = SeriesById(v.SeriesId);
                    if (s == null)
                    {
                        continue;
                    }

                    var key = Key(s, party);
                    nextNumbers[key] = Math.Max(nextNumbers.GetValueOrDefault(key, 1L), Identifiers.LastNumber(v.Label) + 1L);
                }
            }
        }

        // This is -1 when no entry was numbered before. Entries before this index are insertions
        // among carried ones and receive sub-letters.
        var lastPrevious = flat.FindLastIndex(f => previousRows.ContainsKey(f.Entry.Id));
        Dictionary<string, long> sectionNext = new();
        long nextPage = firstPage;
        // Continued page labels resume after the highest previous label number, or after firstPage
        // - 1 when that is higher.
        long nextContinued = (prev?.Rows ?? Array.Empty<NumberingRowDto>()).Select(r => Identifiers.LastNumber(r.Label)).Append((long)(firstPage - 1)).Max() + 1L;
        long nextRevision = 1L;
        var result = new List<NumberingRowDto>();

        for (var i = 0; i < flat.Count; i++)
        {
            var (entry, section, party) = flat[i];
            var title = Title(library, entry);
            NumberingRowDto? old = previousRows.GetValueOrDefault(entry.Id);
            var partySeries = SeriesForParty(series, party);
            // Processing in flat order makes each carried entry the base that following inserted
            // entries letter from.
            if (old != null)
            {
                foreach (NumberingRowIdentifierDto v in IdentifierRows(pack, old, party))
                {
                    IdentifierSeries? s = SeriesById(v.SeriesId);
                    if (s != null)
                    {
                        currentNumbers[Key(s, party)] = Identifiers.LastNumber(v.Label);
                    }
                }
            }

            // Rows removed later keep their old label and identifiers and consume no counters.
            // Removed-later or removed-current kinds keep a single page slot when the leading
            // series is per-entry under AssignNew, else their old page count. Other kinds take no
            // pages.
            if (entry.State == EntryState.RemovedLater)
            {
                var kind = entry.RemovalKind ?? RemovalKind.RemovedBefore;
                var keepsSlot = assignNew && partySeries.Count > 0 && !VolumeKinds.Contains(partySeries[0].Kind);
                result.Add(new()
                {
                    EntryId = entry.Id,
                    Title = title,
                    Label = old?.Label ?? ".cv",
                    PageCount = kind is RemovalKind.RemovedLater or RemovalKind.RemovedCurrent ? keepsSlot ? 1 : old?.PageCount ?? 0 : 0,
                    Status = RemovalStatus(kind),
                    Identifiers = old?.Identifiers
                });
                continue;
            }

            var pages = PageCount(library, entry);
            IReadOnlyList<NumberingRowIdentifierDto> identifiers = Array.Empty<NumberingRowIdentifierDto>();
            string label;
            // Branch order matters. Section numbering comes first, then kept previous labels, then
            // revision labels for new entries, and finally series identifiers with a page label
            // chosen by policy.
            if (numberThisSection)
            {
                var start = sectionNext.GetValueOrDefault(section, 1L);
                label = Identifiers.Span(start, pages, n => section + separator + Identifiers.Invariant(n));
                sectionNext[section] = start + pages;
            }
            else if (renumberFull && old != null)
            {
                label = old.Label;
                identifiers = old.Identifiers ?? Array.Empty<NumberingRowIdentifierDto>();
            }
            else if (renumberFull && revisionSeries != null)
            {
                label = Identifiers.Span(nextRevision, pages, RevisionLabel);
                nextRevision += pages;
            }
            else
            {
                // A continued insert or an entry that fills another gets a sub-letter when Sub can
                // give one; otherwise Next issues a fresh number.
                var useSub = renumberFull && (i < lastPrevious || !string.IsNullOrEmpty(entry.Fills));
                // The identifier list is computed in every mode, so the series counters also
                // advance when the label comes from pages.
                identifiers = (pages > 0 ? partySeries : new List<IdentifierSeries>()).Select(s =>
                {
                    var sub = useSub ? Sub(s, party, entry) : null;
                    return new NumberingRowIdentifierDto
                    {
                        SeriesId = s.Id,
                        Label = !string.IsNullOrEmpty(sub) ? sub : Next(s, party, entry, pages)
                    };
                }).ToList();
                if (assignNew)
                {
                    label = identifiers.Count > 0 ? identifiers[0].Label : "";
                }
                else if (renumberFull)
                {
                    label = Identifiers.Span(nextContinued, pages, Identifiers.Invariant);
                    nextContinued += pages;
                }
                else
                {
                    label = Identifiers.Span(nextPage, pages, Identifiers.Invariant);
                    nextPage += pages;
                }
            }

            // Checked in this order: the entry's own state, then whether it is new to a
            // continuation, then whether its label changed from the previous row.
            var status = entry.State == EntryState.RemovedBefore ? NumberingRowStatus.Excluded
                : entry.State == EntryState.Added ? NumberingRowStatus.Placeholder
                : prev != null && old == null ? NumberingRowStatus.Added
                : old != null && old.Label != label ? NumberingRowStatus.Modified
                : NumberingRowStatus.Carried;
            result.Add(new()
            {
                EntryId = entry.Id,
                Title = title,
                Label = label,
                PageCount = pages,
                Status = status,
                Previous = old != null && old.Label != label ? old.Label : null,
                Identifiers = identifiers.Count > (assignNew ? 1 : 0) ? identifiers : null
            });
        }

        // Adds an against-previous label to each new row with pages. num is the last number of the
        // most recent row that had a previous label, or 0 before any. Letters continue across
        // consecutive inserts. For example, after 12, a 2-page insert gets 12 + Letters(1) to 12 +
        // Letters(2), and a following 1-page insert gets 12 + Letters(3).
        if (prev != null && policy.Outputs.Contains(ChangePolicyOutput.ContinueOutputNumbering))
        {
            long num = 0L;
            Dictionary<long, long> inserted = new();
            for (var j = 0; j < result.Count; j++)
            {
                var row = result[j];
                if (previousRows.TryGetValue(row.EntryId, out var single) && !string.IsNullOrEmpty(single.Label))
                {
                    num = Identifiers.LastNumber(single.Label);
                }

                if (row is not {Status: NumberingRowStatus.Added, PageCount: > 0})
                {
                    continue;
                }

                var first = inserted.GetValueOrDefault(num) + 1;
                inserted[num] = first + row.PageCount - 1;
                var after = num;
                result[j] = row with {AgainstPrevious = Identifiers.Span(first, row.PageCount, b => Identifiers.Invariant(after) + Identifiers.Letters(b))};
            }
        }

        if (pack.PlaceholderPointer)
        {
            for (var k = 0; k < result.Count; k++)
            {
                var entryId = result[k].EntryId;
                // The first flat entry that fills this row's entry; the default struct, with a
                // null Entry, means none.
                FlatEntry filler = flat.FirstOrDefault(f => f.Entry.Fills == entryId);
                NumberingRowDto? fillerRow = filler.Entry == null ? null : result.FirstOrDefault(x => x.EntryId == filler.Entry.Id);
                if (string.IsNullOrEmpty(fillerRow?.Label))
                {
                    continue;
                }

                // Takes the text before the first en dash, so a ranged label written with one
                // points at its first value.
                var pointer = fillerRow.Label.Split("–")[0];
                result[k] = result[k] with {Pointer = pointer};
            }
        }

        // The total includes front matter, placeholder pages and any slots kept by removed rows.
        return new()
        {
            BundleId = bundleId,
            CoverPages = cover,
            IndexPages = index,
            TotalPages = cover + index + result.Sum(r => r.PageCount),
            Rows = result
        };
    }
}
