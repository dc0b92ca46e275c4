namespace Lornetec.Bind.Text;

using System.Collections.Generic;
using System.Linq;
using Lornetec.Bind.Types;

/// <summary>
/// A naming lexicon compiled for one query: its criteria and the query's options.
/// </summary>
public sealed record CompiledQuery(
    IReadOnlyList<Criterion> Criteria,
    bool WholeWord,
    bool MatchCase
)
{
    /// <summary>Pattern ids the query requested that no criterion of this lexicon covers.</summary>
    public IReadOnlyList<string> PatternsNotSearched(FindRequestDto request) =>
    [
        .. SuggestCoverage.Unalias(request.PatternIds)
            .Where(id => Criteria.All(c => c.Id != id))
    ];
}
