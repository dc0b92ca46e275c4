/*
 * Lines up departures from a chain of document comparisons into shared rows, treating each
 * comparison's original document as the previous comparison's current document. For every
 * comparison it first gives each clause an effective index, carrying indices forward through the
 * previous comparison's current-paragraph lookup. It then merges the clause orders of all
 * comparisons into one sequence. Each departure is placed on an effective index by trying
 * end-of-paragraph anchoring, then content clauses, then paragraph indices, then clause ID. Each
 * index in the merged order that has at least one departure becomes a row with per-comparison
 * entries and reasons for any empty columns. All inputs are read by the same comparison position,
 * so entry k of every list must describe comparison k.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Lornetec.Docx.ChangeList.DeparturesTable.Models;
using Lornetec.Docx.ChangeList.Models;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Alignment;

/// <summary>
/// Builds aligned departures blocks from multi-version comparisons using clause IDs for matching.
///
/// This aligner:
/// 1. Tracks effective indices through versions (baseline and inserted clauses)
/// 2. Maps clause IDs across versions for accurate matching
/// 3. Handles deletion/insertion detection (positioning deletions relative to preceding clauses)
/// 4. Anchors clause-ID footnotes to end-of-paragraph effective indices so their
///    column placement tracks end-of-paragraph shifts rather than deep-child expansion.
/// </summary>
public static class TimelineDeparturesAligner
{
    /// <summary>
    /// Without extended clause lists, clause-ID footnotes cannot be traced through the previous
    /// comparison's container paragraphs, so they resolve through the plain paragraph and ID
    /// mappings only.
    /// </summary>
    public static IReadOnlyList<AlignedDepartureEntryRow> Align(
        IEnumerable<List<DepartureEntry>> departuresByComparison,
        IEnumerable<ClausesData> clausesByComparison)
        => Align(departuresByComparison, clausesByComparison, extendedClausesByComparison: null);

    public static IReadOnlyList<AlignedDepartureEntryRow> Align(
        IEnumerable<List<DepartureEntry>> departuresByComparison,
        IEnumerable<ClausesData> clausesByComparison,
        IEnumerable<IReadOnlyList<ExtendedClauseInfo>>? extendedClausesByComparison)
    {
        // The inputs are materialised once because later steps index them by comparison position
        // many times.
        var departures = departuresByComparison.ToList();
        var clauses = clausesByComparison.ToList();
        var extendedClauses = extendedClausesByComparison?.ToList();

        // With no departures there is nothing to place, so the clause mapping work is skipped even
        // when clause data is present.
        if (departures.Count == 0)
        {
            return new List<AlignedDepartureEntryRow>();
        }

        // Build effective index mappings using ClausesData directly
        var versionMappings = BuildVersionClauseMappingsFromClauses(clauses);

        // Build ordered list of effective indices
        var effectiveIndices = BuildOrderedEffectiveIndicesFromClauses(clauses, versionMappings);

        // Assign departures to aligned indices
        return AssignDeparturesToIndicesWithIds(departures, versionMappings, effectiveIndices, extendedClauses);
    }

    /// <summary>
    /// Builds effective index mappings using ClausesData directly.
    /// </summary>
    private static List<ClauseMappings> BuildVersionClauseMappingsFromClauses(List<ClausesData> clauses)
    {
        var result = new List<ClauseMappings>();

        // Versions are processed in order because each one looks up the mapping already built for
        // the one before it; clause IDs must be unique within a comparison, since ToDictionary
        // throws on duplicates.
        for (var versionIndex = 0; versionIndex < clauses.Count; versionIndex++)
        {
            var byClauseId = new Dictionary<int, EffectiveIndex>();
            var byCurrentParagraphIndex = new Dictionary<int, EffectiveIndex>();

            // Build lookup structures
            var clausesById = clauses[versionIndex].Clauses.ToDictionary(c => c.Id);
            // Children are grouped by parent and ordered by Id; a clause's zero-based position in
            // its group becomes its relative path segment when section-header numbering applies.
            var clausesByParentId = clauses[versionIndex].Clauses
                .OrderBy(c => c.Id)
                .ToLookup(c => c.ParentClauseId);

            foreach (var clause in clauses[versionIndex].Clauses)
            {
                EffectiveIndex effectiveIndex;

                // Cases are tried in order: section-header child path; inserted clause with no
                // original paragraph, keyed by its Id with origin versionIndex + 1 so it never
                // counts as baseline; baseline paragraph in the first comparison; otherwise the
                // index the previous comparison gave to the paragraph this clause came from.
                if (TryResolveSectionHeaderChildNumbering(clause, byClauseId, clausesById, clausesByParentId, out var resolvedIndex))
                {
                    effectiveIndex = resolvedIndex;
                }
                else if (clause.OriginalParagraphIndex == null)
                {
                    // Inserted with no match in V1 (nested child or top-level insert like SECTION_3)
                    // Use insertion order as the base index so they don't collide
                    effectiveIndex = new EffectiveIndex(clause.Id, versionIndex + 1);
                }
                else if (versionIndex == 0)
                {
                    // First comparison - no base index
                    effectiveIndex = new EffectiveIndex(clause.OriginalParagraphIndex.Value, 0);
                }
                else
                {
                    // Match the clause of the previous version
                    if (!result[versionIndex - 1].ByCurrentParagraphIndex.TryGetValue(
                        clause.OriginalParagraphIndex.Value,
                        out var matched))
                    {
                        // The previous comparison never produced this paragraph, so the clause
                        // starts its own lineage with this comparison as origin; for example,
                        // paragraph 12 unmatched in comparison 2 becomes (12, 2).
                        matched = new EffectiveIndex(
                            clause.OriginalParagraphIndex.Value, versionIndex);
                    }
                    // Reusing the previous comparison's index is what lets one clause share a
                    // single row across all columns.
                    effectiveIndex = matched;
                }

                // This is stored as soon as the clause is visited, so a section-header child can
                // resolve only through an ancestor that appears earlier in the Clauses list.
                byClauseId[clause.Id] = effectiveIndex;

                if (clause.CurrentParagraphIndex != null)
                {
                    var currentIdx = clause.CurrentParagraphIndex.Value;
                    // When several clauses share one current paragraph, the smallest index by
                    // CompareTo is kept, so the next comparison's lookup for that paragraph does
                    // not depend on clause order.
                    if (!byCurrentParagraphIndex.TryGetValue(currentIdx, out var existing)
                        || effectiveIndex.CompareTo(existing) < 0)
                    {
                        byCurrentParagraphIndex[currentIdx] = effectiveIndex;
                    }
                }
            }

            result.Add(new ClauseMappings(byClauseId, byCurrentParagraphIndex));
        }

        return result;
    }

    /// <summary>
    /// Child numbers under a section header can be outline-driven even though OOXML gives child paragraphs no number text.
    /// When a header has no match in V1, construct a path such as "9.4" by walking into the parent's matched baseline sibling list.
    /// </summary>
    private static bool TryResolveSectionHeaderChildNumbering(
        ClauseInfo clause,
        IReadOnlyDictionary<int, EffectiveIndex> byClauseId,
        IReadOnlyDictionary<int, ClauseInfo> clausesById,
        ILookup<int?, ClauseInfo> clausesByParentId,
        out EffectiveIndex effectiveIndex)
    {
        effectiveIndex = default;

        // Only section headers that have neither an original nor a current paragraph qualify;
        // every other clause falls through to the regular cases.
        if (clause.OriginalParagraphIndex != null ||
            clause.CurrentParagraphIndex != null ||
            !clause.ClauseType.HasFlag(ClauseType.SectionHeader))
        {
            return false;
        }

        // Sibling offsets are collected from the clause upward, and the stack yields them
        // outermost first when they are joined into a path.
        var childOffsets = new Stack<int>();
        var current = clause;
        while (current.ParentClauseId is { } parentId &&
               clausesById.TryGetValue(parentId, out var parent))
        {
            var siblings = clausesByParentId[parent.Id].ToList();
            if (siblings.Count == 0)
            {
                return false;
            }

            // This is the zero-based position among the parent's children, ordered by Id.
            var siblingOffset = siblings.FindIndex(sibling => sibling.Id == current.Id);
            if (siblingOffset < 0)
            {
                return false;
            }

            childOffsets.Push(siblingOffset);

            // The walk stops at the nearest ancestor that already has an index. For example, if
            // the parent's path is empty and the clause is its fourth child, the path becomes
            // 0003; if only the grandparent is indexed and the parent is its second child, the
            // path becomes 0001.0003.
            if (byClauseId.TryGetValue(parent.Id, out var parentIndex))
            {
                var childIndex = parentIndex with
                {
                    RelativePath = AppendRelativePath(parentIndex.RelativePath, childOffsets),
                };
                effectiveIndex = childIndex;
                return true;
            }

            // The parent has no index yet, so the walk climbs one level and keeps the offsets
            // already pushed.
            current = parent;
        }

        // The walk reached a root or a parent missing from this version without finding an indexed
        // ancestor, so the caller uses the other cases.
        return false;
    }

    private static string AppendRelativePath(string parentPath, IEnumerable<int> offsets)
    {
        // Each offset is zero-padded to four digits, so offsets 1 then 3 give 0001.0003.
        var childPath = string.Join(".", offsets.Select(segment => segment.ToString("D4", CultureInfo.InvariantCulture)));

        // The new segments are appended under an existing path; for example, parent 0002 with
        // offset 5 gives 0002.0005.
        if (!string.IsNullOrEmpty(parentPath))
        {
            return $"{parentPath}.{childPath}";
        }

        return childPath;
    }

    /// <summary>
    /// Builds ordered list of effective indices using ClausesData.
    /// </summary>
    private static List<EffectiveIndex> BuildOrderedEffectiveIndicesFromClauses(
        List<ClausesData> clauses,
        List<ClauseMappings> versionMappings)
    {
        var rawOrder = new List<EffectiveIndex>();

        if (clauses.Count == 0)
        {
            return rawOrder;
        }

        // Start with first version's clauses
        foreach (var clause in clauses[0].Clauses)
        {
            // Clauses that have no entry in this comparison's mapping are left out of the order.
            if (versionMappings[0].ByClauseId.TryGetValue(clause.Id, out var effectiveIdx))
            {
                rawOrder.Add(effectiveIdx);
            }
        }

        // Merge subsequent versions
        for (var versionIndex = 1; versionIndex < clauses.Count; versionIndex++)
        {
            var newVersionOrder = new List<EffectiveIndex>();

            foreach (var clause in clauses[versionIndex].Clauses)
            {
                if (versionMappings[versionIndex].ByClauseId.TryGetValue(clause.Id, out var effectiveIdx))
                {
                    newVersionOrder.Add(effectiveIdx);
                }
            }

            // Each later comparison's order is folded into the running order, so clauses that
            // first appear in later versions sit next to the neighbours they had there.
            rawOrder = MergeSequences(rawOrder, newVersionOrder);
        }

        return rawOrder;
    }

    /// <summary>
    /// Merge sequences preserving relative order and placing newly inserted items
    /// right before the next element that exists in the base sequence.
    /// </summary>
    private static List<EffectiveIndex> MergeSequences(List<EffectiveIndex> baseSeq, List<EffectiveIndex> otherSeq)
    {
        var baseLinked = new LinkedList<EffectiveIndex>(baseSeq);
        // Only the first node of each value is recorded, so if the base sequence contains
        // duplicates, insertions anchor to the earliest occurrence.
        var baseNodeByValue = new Dictionary<EffectiveIndex, LinkedListNode<EffectiveIndex>>(baseSeq.Count);
        for (var node = baseLinked.First; node != null; node = node.Next)
        {
            if (!baseNodeByValue.ContainsKey(node.Value))
            {
                baseNodeByValue[node.Value] = node;
            }
        }

        LinkedListNode<EffectiveIndex>? nextExisting = null;
        // The walk runs backwards, so each new item already knows the next element after it that
        // exists in the base.
        for (var i = otherSeq.Count - 1; i >= 0; i--)
        {
            var item = otherSeq[i];
            if (baseNodeByValue.TryGetValue(item, out var existingNode))
            {
                nextExisting = existingNode;
                continue;
            }

            // New items with no existing element after them are appended at the end. Example: base
            // [A,B,C] merged with [A,X,Y,C,Z] gives [A,B,X,Y,C,Z].
            var newNode = nextExisting == null
                ? baseLinked.AddLast(item)
                : baseLinked.AddBefore(nextExisting, item);
            // A new item is registered and becomes the anchor, so a run of new items keeps its own
            // order and a repeated value later in the walk is treated as existing.
            baseNodeByValue[item] = newNode;
            nextExisting = newNode;
        }

        return baseLinked.ToList();
    }

    /// <summary>
    /// Assigns departures to indices using clause ID matching.
    /// </summary>
    private static IReadOnlyList<AlignedDepartureEntryRow> AssignDeparturesToIndicesWithIds(
        List<List<DepartureEntry>> departuresByComparison,
        List<ClauseMappings> clauseMappings,
        List<EffectiveIndex> effectiveIndices,
        IReadOnlyList<IReadOnlyList<ExtendedClauseInfo>>? extendedClausesByComparison)
    {
        // Track which indices are in which versions
        var presentInVersionByMapping = clauseMappings.Select(m =>
            m.ByClauseId.Values.ToHashSet()).ToList();

        // Collect departures for each effective index
        var indexToDepartures = new Dictionary<EffectiveIndex, Dictionary<int, DepartureEntry>>();

        for (int comparisonIndex = 0; comparisonIndex < departuresByComparison.Count; comparisonIndex++)
        {
            foreach (var departure in departuresByComparison[comparisonIndex])
            {
                // Departures that resolve to no index are dropped and produce no row.
                var effectiveIdx = GetDepartureEffectiveIndex(departure, comparisonIndex, clauseMappings, extendedClausesByComparison);

                if (effectiveIdx != null)
                {
                    if (!indexToDepartures.TryGetValue(effectiveIdx.Value, out var dict))
                    {
                        dict = new Dictionary<int, DepartureEntry>();
                        indexToDepartures[effectiveIdx.Value] = dict;
                    }
                    // Two departures of the same comparison that land on the same index are
                    // combined with DepartureEntry.Merge, so each row cell holds one entry.
                    dict[comparisonIndex] = dict.TryGetValue(comparisonIndex, out var existing)
                        ? DepartureEntry.Merge(existing, departure)
                        : departure;
                }
            }
        }

        // Build result rows
        var rows = new List<AlignedDepartureEntryRow>();
        // The merged order can repeat an index, so this set makes sure each index yields at most
        // one row.
        var emittedIndices = new HashSet<EffectiveIndex>();

        foreach (var idx in effectiveIndices)
        {
            if (emittedIndices.Contains(idx))
                continue;
            // An index with no departures yields no row, and a departure whose index is missing
            // from the merged order is never emitted.
            if (!indexToDepartures.TryGetValue(idx, out var departuresByComp))
                continue;

            emittedIndices.Add(idx);

            // Only indices that originate in the first comparison's original document expose their
            // paragraph index on the row; indices from inserted or unmatched clauses pass null.
            var isBaseline = idx.OriginVersion == 0;
            // A comparison counts as present if it has a departure here or its clause mapping
            // contains this index. presentInVersionByMapping is read for every departure
            // comparison, so clauses must cover at least as many comparisons as departures do.
            var presentInNewer = Enumerable.Range(0, departuresByComparison.Count)
                .Where(i => departuresByComp.ContainsKey(i) || presentInVersionByMapping[i].Contains(idx))
                .ToList();
            // The row always holds at least one departure, so these bounds are set whenever a row
            // is built.
            var firstPresent = presentInNewer.Count > 0 ? presentInNewer[0] : (int?)null;
            var lastPresent = presentInNewer.Count > 0 ? presentInNewer[^1] : (int?)null;

            var missingColumns = Enumerable.Range(0, departuresByComparison.Count)
                .Where(i => !departuresByComp.ContainsKey(i)
                            && !presentInVersionByMapping[i].Contains(idx))
                .Select(i =>
                {
                    // Example with four comparisons and presence in 1 and 2: column 0 is
                    // NotYetAdded pointing at 1, and column 3 is Removed pointing at 2; a gap such
                    // as presence in 0 and 2 marks column 1 Absent.
                    if (i < firstPresent)
                        return new MissingColumn(i, MissingColumnReason.NotYetAdded, firstPresent);
                    if (i > lastPresent)
                        return new MissingColumn(i, MissingColumnReason.Removed, lastPresent);
                    return new MissingColumn(i, MissingColumnReason.Absent);
                }).ToList();

            // The row key combines origin, clause index and relative path, so rows from different
            // lineages get different keys even when their clause index is the same.
            rows.Add(new AlignedDepartureEntryRow(
                isBaseline ? idx.ClauseIndex : null,
                departuresByComp,
                missingColumns.Count > 0 ? missingColumns : null,
                $"t:{idx.OriginVersion}:{idx.ClauseIndex}:{idx.RelativePath}"));
        }

        return rows;
    }

    /// <summary>
    /// Returns the effective index for a departure, or null if unknown.
    /// </summary>
    private static EffectiveIndex? GetDepartureEffectiveIndex(
        DepartureEntry departure,
        int versionIndex,
        List<ClauseMappings> versionMappings,
        IReadOnlyList<IReadOnlyList<ExtendedClauseInfo>>? extendedClausesByComparison)
    {
        // End-of-paragraph anchoring wins over everything else, so footnote clause IDs follow the
        // position of their container paragraph rather than that of their own clauses.
        if (TryResolveEndOfParagraphIndex(departure, versionIndex, versionMappings) is { } endOfParagraphIndex)
        {
            return endOfParagraphIndex;
        }

        // Each content clause is resolved on its own, and the departure takes the smallest
        // resolved index, meaning the earliest by CompareTo.
        var effectiveIndices = departure.ContentClauses
            .Select(clause => GetClauseEffectiveIndex(clause, versionIndex, versionMappings, extendedClausesByComparison))
            .Where(index => index != null)
            .Select(index => index!.Value)
            .ToList();

        if (effectiveIndices.Count > 0)
        {
            return effectiveIndices.Min();
        }

        // When no content clause resolves, the departure's own original paragraph is tried:
        // directly in the first comparison, and otherwise through the previous comparison's
        // current-paragraph lookup.
        if (departure.OriginalParagraphIndex != null)
        {
            if (versionIndex == 0)
            {
                return new EffectiveIndex(departure.OriginalParagraphIndex.Value, 0);
            }
            if (versionMappings[versionIndex - 1].ByCurrentParagraphIndex.TryGetValue(
                departure.OriginalParagraphIndex.Value,
                out var mapped))
            {
                return mapped;
            }
        }

        // As a last resort, the departure's ParagraphIndex is looked up among this comparison's
        // clause-ID keys.
        if (versionMappings[versionIndex].ByClauseId.TryGetValue(departure.ParagraphIndex, out var fallback))
        {
            return fallback;
        }

        return null;
    }

    /// <summary>
    /// Returns true when a departure is an inline footnote paragraph anchored at the end of its container paragraph.
    /// </summary>
    private static bool HasEndOfParagraphCharacterId(DepartureEntry departure)
    {
        // The departure needs an original paragraph and at least one content clause to be treated
        // as end-of-paragraph.
        if (departure.OriginalParagraphIndex == null ||
            departure.ContentClauses.Count == 0)
        {
            return false;
        }

        var anchor = departure.AnchorContextClause;
        if (anchor == null || anchor.CurrentParagraphIndex == null)
        {
            return false;
        }

        // It qualifies only when every content clause sits in the same current paragraph as its
        // anchor context clause.
        return departure.ContentClauses.All(clause => clause.CurrentParagraphIndex == anchor.CurrentParagraphIndex);
    }

    /// <summary>
    /// Resolves an end-of-paragraph departure through the previous version's current-to-baseline mapping.
    /// </summary>
    private static EffectiveIndex? TryResolveEndOfParagraphIndex(
        DepartureEntry departure,
        int versionIndex,
        List<ClauseMappings> versionMappings)
    {
        // Returning null here lets the caller try content-clause resolution next.
        if (!HasEndOfParagraphCharacterId(departure))
        {
            return null;
        }

        if (departure.OriginalParagraphIndex == null)
        {
            return null;
        }

        // In the first comparison, the original paragraph index is itself the baseline index.
        if (versionIndex == 0)
        {
            return new EffectiveIndex(departure.OriginalParagraphIndex.Value, 0);
        }

        // The departure's original paragraph is the previous comparison's current paragraph, so
        // that comparison's lookup gives the shared index; if no entry is found, the caller falls
        // back to the other rules.
        if (!versionMappings[versionIndex - 1].ByCurrentParagraphIndex.TryGetValue(
            departure.OriginalParagraphIndex.Value,
            out var effectiveIdx))
        {
            return null;
        }

        return effectiveIdx;
    }

    /// <summary>
    /// Gets effective index for an extended clause.
    /// </summary>
    private static EffectiveIndex? GetClauseEffectiveIndex(
        ExtendedClauseInfo clause,
        int versionIndex,
        List<ClauseMappings> versionMappings,
        IReadOnlyList<IReadOnlyList<ExtendedClauseInfo>>? extendedClausesByComparison)
    {
        // A clause with an original paragraph is resolved through the earlier comparison's mapping
        // before its own ID is tried.
        if (clause.OriginalParagraphIndex != null)
        {
            if (versionIndex == 0)
            {
                return new EffectiveIndex(clause.OriginalParagraphIndex.Value, 0);
            }

            // Footnote clauses are traced through the paragraph that contained them in the
            // previous comparison before the plain paragraph lookup is used.
            if (TryResolveCharacterIdFootnoteIndex(clause, versionIndex, versionMappings, extendedClausesByComparison)
                is { } characterIdIndex)
            {
                return characterIdIndex;
            }

            if (versionMappings[versionIndex - 1].ByCurrentParagraphIndex.TryGetValue(
                clause.OriginalParagraphIndex.Value,
                out var effectiveIdx))
            {
                return effectiveIdx;
            }
        }

        // Fallback: try to find by clause ID in the current version
        if (versionMappings[versionIndex].ByClauseId.TryGetValue(clause.Id, out var fallback))
        {
            // This covers inserted clauses and clauses whose original paragraph could not be
            // traced.
            return fallback;
        }

        return null;
    }

    /// <summary>
    /// Anchors a clause-id footnote to the paragraph it sits in, in the version the mapping targets.
    /// </summary>
    private static EffectiveIndex? TryResolveCharacterIdFootnoteIndex(
        ExtendedClauseInfo clause,
        int versionIndex,
        List<ClauseMappings> versionMappings,
        IReadOnlyList<IReadOnlyList<ExtendedClauseInfo>>? extendedClausesByComparison)
    {
        // Tracing through the previous comparison needs an original paragraph, a previous
        // comparison and the extended clause lists.
        if (clause.OriginalParagraphIndex == null ||
            versionIndex <= 0 ||
            extendedClausesByComparison == null)
        {
            return null;
        }

        // The list for the previous comparison must exist at versionIndex - 1.
        var previousClauses = extendedClausesByComparison[versionIndex - 1];
        // Candidates are the previous comparison's clauses that sit in this clause's original
        // paragraph, with only the first kept for each Id.
        var candidates = previousClauses
            .Where(previousClause => previousClause.CurrentParagraphIndex == clause.OriginalParagraphIndex)
            .GroupBy(previousClause => previousClause.Id)
            .Select(group => group.First())
            .ToList();

        if (candidates.Count == 0)
        {
            // No container paragraph in the previous version: let the caller fall back to other mappings.
            return null;
        }

        if (candidates.Count == 1)
        {
            // This recurses one comparison back; the depth is bounded because the call at
            // comparison 0 returns the baseline index directly.
            return GetClauseEffectiveIndex(candidates[0], versionIndex - 1, versionMappings, extendedClausesByComparison);
        }

        // Several candidates are ranked by shared token count, and only candidates with a count
        // above zero are kept. Ties go to the higher original paragraph index, with null ranked
        // lowest.
        var bestMatch = candidates
            .Select(previousClause => new
            {
                PreviousClause = previousClause,
                Similarity = CalculateClauseTextSimilarity(previousClause, clause),
            })
            .Where(candidate => candidate.Similarity > 0)
            .OrderByDescending(candidate => candidate.Similarity)
            .ThenByDescending(candidate => candidate.PreviousClause.OriginalParagraphIndex ?? int.MinValue)
            .FirstOrDefault();

        if (bestMatch != null)
        {
            return GetClauseEffectiveIndex(bestMatch.PreviousClause, versionIndex - 1, versionMappings, extendedClausesByComparison);
        }

        // No candidate shares any token, so the caller falls back to the plain paragraph mapping.
        return null;
    }

    /// <summary>
    /// Counts how many distinct tokens two clauses share.
    /// </summary>
    private static int CalculateClauseTextSimilarity(ExtendedClauseInfo first, ExtendedClauseInfo second)
    {
        // Sets remove repeated tokens, so a word counts once however often it occurs.
        var firstTokens = new HashSet<string>(GetSignificantClauseTokens(first));
        var secondTokens = new HashSet<string>(GetSignificantClauseTokens(second));

        if (firstTokens.Count == 0 || secondTokens.Count == 0)
        {
            return 0;
        }

        // The score is the count of distinct shared terms; for example, {payment, within, days}
        // against {payment, days, notice} gives 2.
        return firstTokens.Intersect(secondTokens).Count();
    }

    /// <summary>
    /// Splits clause text into lowercase alphanumeric terms longer than two characters.
    /// </summary>
    private static IEnumerable<string> GetSignificantClauseTokens(ExtendedClauseInfo clause)
    {
        // Text is preferred over Value and blank tokens are skipped. Splitting on anything that is
        // not an ASCII letter or digit and keeping terms of three or more characters turns "Net-30
        // days" into net and days, dropping 30.
        return clause.Tokens
            .Select(token => token.Text ?? token.Value)
            .Where(text => !string.IsNullOrWhiteSpace(text))
            .SelectMany(text => Regex.Split(text, "[^A-Za-z0-9]+"))
            .Select(term => term.ToLowerInvariant())
            .Where(term => term.Length > 2);
    }
}
