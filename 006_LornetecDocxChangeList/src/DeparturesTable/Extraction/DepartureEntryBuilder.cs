using Lornetec.Docx.ChangeList.DeparturesTable.Models;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Extraction;

internal sealed class DepartureEntryBuilder
{
    /// <summary>
    ///     Context that remains consistent during one extraction task.
    /// </summary>
    private readonly DepartureExtractionParameters parameters;

    private readonly Dictionary<int, IReadOnlyList<ExtendedClauseInfo>> paragraphSequencesParagraphClausesMap;

    /// <summary>
    ///     <para>value (<see cref="ChangesReportItem" />): items reported by LibreOffice's changes report</para>
    ///     <para>key (<see cref="string" />): <see cref="ChangesReportItem.TokenIds" /></para>
    /// </summary>
    private readonly Dictionary<string, ChangesReportItem> changesReport;

    /// <summary>
    ///     Clauses keyed by id.
    /// </summary>
    private readonly Dictionary<int, ExtendedClauseInfo> clausesIdMap;

    /// <summary>
    ///     <para>value (<see cref="List{T}" />): items reported by LibreOffice's changes report</para>
    ///     <para>key (<see cref="string" />): <see cref="ChangesReportItem.SelfInfo" />.Name</para>
    /// </summary>
    private readonly Dictionary<string, List<ChangesReportItem>> movesByName;

    /// <summary>
    ///     Initializes a new instance of the <see cref="DepartureEntryBuilder" /> class.
    /// </summary>
    /// <param name="parameters">
    ///     The departure extraction parameters, e.g. the author.
    /// </param>
    /// <param name="extendedClauses">Clauses from <see cref="DepartureEntryExtractor.GetExtendedClausesInfo" />.</param>
    /// <param name="changesReport">Changes report that was requested from LibreOffice when producing the input documents.</param>
    /// <param name="movesByName">Moved text where name is the key and found between two moves is the value.</param>
    public DepartureEntryBuilder(
        DepartureExtractionParameters parameters,
        IReadOnlyList<ExtendedClauseInfo> extendedClauses,
        Dictionary<string, ChangesReportItem> changesReport,
        Dictionary<string, List<ChangesReportItem>> movesByName)
    {
        this.parameters = parameters;
        this.changesReport = changesReport;
        this.movesByName = movesByName;
        clausesIdMap = extendedClauses.ToDictionary(clause => clause.Id);
        // Only Text clauses with a current paragraph index are grouped, ordered by Id so that
        // element 0 of each group is the clause that owns the combined entry.
        paragraphSequencesParagraphClausesMap = extendedClauses.Where(c =>
                c.CurrentParagraphIndex.HasValue && c.ClauseType.HasFlag(ClauseType.Text))
            .GroupBy(c => c.CurrentParagraphIndex!.Value)
            .ToDictionary(group => group.Key, group => group.OrderBy(c => c.Id).ToList() as IReadOnlyList<ExtendedClauseInfo>);
    }

    public IReadOnlyList<DepartureEntry> Build(
        IReadOnlyList<ExtendedClauseInfo> extendedClauses,
        DepartureExtractionMode mode,
        DeparturesExportScope scope)
    {
        // Clauses before the first MainSection clause are exported as additions; the flag is
        // cleared for good once a MainSection clause is met, so every clause from there on gets
        // its section headers.
        var shouldExportAsAddition = extendedClauses.Any(clause => clause.ClauseType.HasFlag(ClauseType.MainSection));
        var result = new List<DepartureEntry>();

        foreach (var clause in extendedClauses)
        {
            if (clause.ClauseType.HasFlag(ClauseType.MainSection))
            {
                shouldExportAsAddition = false;
            }

            var sequence = mode == DepartureExtractionMode.CombinedAggregationCandidates
                ? TryGetParagraphSequence(clause)
                : null;

            if (sequence is not null)
            {
                // A paragraph sequence yields one entry, built when the loop reaches its lowest-id
                // clause; later clauses of the same paragraph are skipped here because they are
                // already included through relatedCandidates.
                if (sequence[0].Id != clause.Id || !ShouldKeep(sequence, scope))
                {
                    continue;
                }

                var shift = GetRedlineShift(clause, shouldExportAsAddition);
                var relatedCandidates = sequence.Skip(1);
                var departureClauses = CreateDepartureClauses(clause, shift, relatedCandidates);
                result.Add(CreateEntry(clause, departureClauses, shift, shouldExportAsAddition));
                continue;
            }

            if (!ShouldKeep(new[] { clause }, scope))
            {
                continue;
            }

            var clauseShift = GetRedlineShift(clause, shouldExportAsAddition);
            var clauseDepartureClauses = CreateDepartureClauses(clause, clauseShift, Enumerable.Empty<ExtendedClauseInfo>());
            result.Add(CreateEntry(clause, clauseDepartureClauses, @clauseShift, shouldExportAsAddition));
        }

        return result;
    }


    private DepartureEntry CreateEntry(ExtendedClauseInfo clause, IReadOnlyList<ExtendedClauseInfo> departureClauses,
        IReadOnlyList<ExtendedClauseInfo> redlineShift, bool shouldExportAsAddition)
    {
        // The report items, the zero value and the id set start empty here and are not filled by
        // this builder.
        return new DepartureEntry(
            departureClauses,
            redlineShift,
            new List<ChangesReportItem>(),
            0,
            clause.Id,
            clause.OriginalParagraphIndex,
            new HashSet<int>(),
            parameters.Author,
            shouldExportAsAddition);
    }

    private bool ShouldKeep(IEnumerable<ExtendedClauseInfo> sequence, DeparturesExportScope scope)
    {
        var textClauses = sequence.Where(c => c.ClauseType.HasFlag(ClauseType.Text)).ToList();
        // A sequence without Text clauses is never kept, whatever the scope.
        if (!textClauses.Any())
        {
            return false;
        }

        // Any scope other than Changes or FilteredChanges keeps every sequence that has text.
        return scope switch
        {
            DeparturesExportScope.Changes => textClauses.Any(c => c.HasVisibleChange()),
            DeparturesExportScope.FilteredChanges => textClauses.Any(IsFiltered),
            _ => true
        };
    }

    private IReadOnlyList<ExtendedClauseInfo>? TryGetParagraphSequence(ExtendedClauseInfo clause)
    {
        if (!clause.CurrentParagraphIndex.HasValue)
        {
            // If clause is not in paragraph, then it makes no sense checking for paragraph sequences in combined mode.
            return null;
        }

        if (!paragraphSequencesParagraphClausesMap.TryGetValue(clause.CurrentParagraphIndex.Value,
                out var sequence))
        {
            return null;
        }

        if (sequence.Count <= 1)
        {
            return null;
        }

        // Only paragraphs mixing changed and unchanged clauses are combined; a paragraph that is
        // all changed or all unchanged falls back to one entry per clause.
        if (!sequence.Any(c => c.HasChanges) || !sequence.Any(c => !c.HasChanges))
        {
            return null;
        }

        return sequence;
    }

    /// <summary>
    ///     Provides the enclosing section headers of the current clause, outermost first, without the first two.
    /// </summary>
    private IReadOnlyList<ExtendedClauseInfo> GetRedlineShift(ExtendedClauseInfo clause, bool shouldExportAsAddition)
    {
        return shouldExportAsAddition
            ? new List<ExtendedClauseInfo>()
            : CollectSectionHeaders(clause.Id).EnumerateReversed().Skip(2).AsReadOnlyList();
    }

    private List<ExtendedClauseInfo> CollectSectionHeaders(int? parentClauseId)
    {
        var result = new List<ExtendedClauseInfo>();
        // Walks up the parent chain until the id is null or unknown; an id missing from
        // clausesIdMap ends the walk because its parent cannot be resolved. Non-header ancestors
        // are passed through without being added.
        while (parentClauseId != null)
        {
            var parentClause = clausesIdMap.ValueOrDefault(parentClauseId.Value);
            if (parentClause is not null && parentClause.ClauseType.HasFlag(ClauseType.SectionHeader))
            {
                result.Add(parentClause);
            }

            parentClauseId = parentClause?.ParentClauseId;
        }

        return result;
    }

    private static IReadOnlyList<ExtendedClauseInfo> CreateDepartureClauses(
        ExtendedClauseInfo clause,
        IReadOnlyList<ExtendedClauseInfo> aggregationCandidates,
        IEnumerable<ExtendedClauseInfo> relatedDepartureCandidates)
    {
        var resultClauses = new List<ExtendedClauseInfo>();
        // A section header is kept as a departure clause only when it has no enclosing headers
        // left to show; otherwise it already appears in the shift context.
        if (!clause.ClauseType.HasFlag(ClauseType.SectionHeader) || !aggregationCandidates.Any())
        {
            resultClauses.Add(clause);
        }

        foreach (var candidate in relatedDepartureCandidates)
        {
            // Candidates already present among the section headers are left out, so a heading is
            // never listed both as context and as a departure clause.
            if (!aggregationCandidates.All(existing => existing.Id != candidate.Id))
            {
                continue;
            }

            if (resultClauses.All(existing => existing.Id != candidate.Id))
            {
                resultClauses.Add(candidate);
            }
        }

        return resultClauses.AsReadOnlyList();
    }

    /// <summary>
    ///     Determines whether the passed <paramref name="clause" /> is linked to filtered data.
    /// </summary>
    private bool IsFiltered(ExtendedClauseInfo clause)
    {
        // Only visible changes count, so a clause whose tokens appear in the report but shows no
        // change is not kept.
        return clause.HasVisibleChange() && IsFilteredChange(clause);
    }

    /// <summary>
    ///     <para>
    ///         Determines whether the passed <see cref="ExtendedClauseInfo" /> clause is filtered in
    ///         <see cref="changesReport" />
    ///     </para>
    ///     <para>
    ///         <paramref name="clause" /> object may either be a move or a change
    ///     </para>
    /// </summary>
    /// <param name="clause">Clause identified by <see cref="ExtendedClauseInfo.TokenIds" />.</param>
    private bool IsFilteredChange(ExtendedClauseInfo clause)
    {
        // A direct match on any token id against the report keys is enough; otherwise the clause
        // is matched against the token ids of every reported move.
        if (clause.TokenIds.Intersect(changesReport.Keys).Any())
        {
            return true;
        }

        // This scans all moves for each clause, so its cost grows with the number of moves times
        // the token ids per move.
        return movesByName.Values.SelectMany(moveList => moveList)
            .Any(moveItem => moveItem.TokenIds?.Any(clause.TokenIds.Contains) == true);
    }
}
