using System.Collections.Generic;
using Lornetec.Collections;
using Lornetec.Docx.Compare.Diff.SpecialHandling;

namespace Lornetec.Docx.Compare.LayoutAgnostic;

/// <summary>
/// A split-point view over a fold's operation: reports its untagged sub-spans and its tagged sub-spans as
/// (del,ins) lengths. It owns no tagger and asserts nothing, so it is side-effect free however often it is
/// re-enumerated or dropped unread.
/// </summary>
internal static class AffixFold
{
    /// <summary>
    /// Splits an operation into its untagged spans (del,ins,false) and tagged spans (del,ins,true), in document order.
    /// With no affix tagger, or one that does not apply, the whole operation is one untagged span.
    /// </summary>
    public static IEnumerable<(int delLength, int insLength, bool isTagged)> SplitByAffix(
        IgnoredAffixTagger affixTagger, DelIns delIns)
    {
        // The whole operation is wrapped as a single untagged pair so the tagger sees the same
        // shape it would in the diff itself.
        var single = new TaggedDelIns(delIns.Del.ToString(), delIns.Ins.ToString(), SpecialTreatment.None);
        if (affixTagger is null || !affixTagger.AppliesTo(single))
        {
            // With no tagger the lengths are the full del and ins lengths, so the sums across
            // spans always equal the original lengths.
            yield return (single.Del.Length, single.Ins.Length, false);
            yield break;
        }

        foreach (var span in affixTagger.Tag(single))
        {
            // Any tag other than None counts as tagged; only span lengths are reported, never
            // content.
            yield return (span.Del.Length, span.Ins.Length, span.Tag != SpecialTreatment.None);
        }
    }
}
