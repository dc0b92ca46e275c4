using System.Collections.Generic;
using System.Linq;
using Lornetec.Collections;

namespace Lornetec.Docx.Compare.Diff.SpecialHandling;

internal class AggregateCharacterFilter : IDelInsFilter
{
    private readonly CharSet _targets;

    public AggregateCharacterFilter(IEnumerable<CharacterTagger> taggers)
    {
        // The filter's target set is the union of the target characters of every tagger; no
        // taggers gives an empty set.
        _targets = [];
        foreach (var tagger in taggers)
        {
            _targets.UnionWith(tagger.GetTargetChars());
        }
    }

    /// <summary>
    /// True when the deleted or the inserted text holds a target character of any tagger.
    /// </summary>
    public bool AppliesTo(TaggedDelIns delIns) =>
        delIns.Del.Any(_targets.Contains) || delIns.Ins.Any(_targets.Contains);
}
