/*
 * Splits a delete/insert pair into a leading affix, a middle and a trailing affix, and tags only
 * the affixes. An affix is a run of ignored characters plus characters that pair up, position by
 * position, within one equivalence set. Register characters through AddIgnored and AddEquivalent
 * before use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Collections;
using static Lornetec.Utilities.NetStandard.Diagnostics.Assert;

namespace Lornetec.Docx.Compare.Diff.SpecialHandling;

/// <summary>
/// Tags w:dels that are only ignored-affixed pairs
/// E.g.:
/// - "bar" => "fubar" ([b] siblings are ignored, "a" => "ub" should be tagged)
/// - "slow" => "shoe" ([o] equivalent,  "sl" => "sho" should be tagged).
/// </summary>
internal class IgnoredAffixTagger : IDelInsTagger, IDelInsFilter
{
    /// <summary>
    /// Ignored and equivalent characters together; only AppliesTo reads this set.
    /// </summary>
    private readonly CharSet _targetRelevantChars = [];
    /// <summary>
    /// Ignored characters are skipped on either side and need no partner.
    /// </summary>
    private readonly CharSet _targetChars = [];
    /// <summary>
    /// Two characters are equivalent only when a single one of these sets holds both.
    /// </summary>
    private readonly List<IReadOnlyCharSet> _equivalentsSets = [];

    public void AddIgnored(IEnumerable<char> chars) => AddIgnored(CharSet.From(chars));

    public void AddIgnored(IReadOnlyCharSet chars)
    {
        _targetChars.UnionWith(chars);
        _targetRelevantChars.UnionWith(chars);
    }

    public void AddEquivalent(IEnumerable<char> chars) => AddEquivalent(CharSet.From(chars));

    public void AddEquivalent(IReadOnlyCharSet chars)
    {
        _equivalentsSets.Add(chars);
        _targetRelevantChars.UnionWith(chars);
    }

    /// <summary>
    /// Only the first and last characters are checked, so this can be true while Tag finds no affix
    /// and returns the pair as one untagged middle.
    /// </summary>
    public bool AppliesTo(TaggedDelIns delIns) =>
        HasRelevantEdgeChars(delIns.Del, _targetRelevantChars)
        || HasRelevantEdgeChars(delIns.Ins, _targetRelevantChars);

    /// <summary>
    /// The second pass runs on the reversed remainders, so the trailing affix never overlaps the
    /// leading one. With ignored {x} and equivalents {a,b}, Del "xaQ" and Ins "bR" give (2,1) and
    /// then (0,0), which yields ("xa","b",IgnoredAffixEdit) and ("Q","R",None).
    /// </summary>
    public IEnumerable<TaggedDelIns> Tag(TaggedDelIns delIns)
    {
        (int prefixLength, int suffixLength) = ComputeAffixInfo(delIns.Del, delIns.Ins);
        (int otherPrefixLength, int otherSuffixLength) = ComputeAffixInfo(
            delIns.Del.Skip(prefixLength).Reverse(),
            delIns.Ins.Skip(suffixLength).Reverse()
        );

        var (delPrefix, delMiddle, delSuffix) = SplitTarget(
            delIns.Del,
            prefixLength,
            otherPrefixLength
        );
        var (insPrefix, insMiddle, insSuffix) = SplitTarget(
            delIns.Ins,
            suffixLength,
            otherSuffixLength
        );

        if (prefixLength > 0 || suffixLength > 0)
        {
            yield return new TaggedDelIns(
                delPrefix,
                insPrefix,
                Tag: MakeAffixTag(prefixLength, suffixLength)
            );
        }

        if (delMiddle.Length > 0 || insMiddle.Length > 0)
        {
            yield return new TaggedDelIns(delMiddle, insMiddle, Tag: SpecialTreatment.None);
        }

        if (otherPrefixLength > 0 || otherSuffixLength > 0)
        {
            yield return new TaggedDelIns(
                delSuffix,
                insSuffix,
                Tag: MakeAffixTag(otherPrefixLength, otherSuffixLength)
            );
        }
    }

    /// <summary>
    /// Walks both sequences in step, skipping and counting ignored characters on each side. It
    /// stops at the first pair that shares no equivalence set. The first value is the Del-side
    /// length and the second the Ins-side length.
    /// </summary>
    private (int prefixLength, int suffixLength) ComputeAffixInfo(
        IEnumerable<char> del,
        IEnumerable<char> ins
    )
    {
        using var delEnum = del.GetEnumerator();
        using var insEnum = ins.GetEnumerator();

        var (delOk, nextDelIgnoreCount) = ValidateCharEnumerator(delEnum);
        var (insOk, nextInsIgnoreCount) = ValidateCharEnumerator(insEnum);

        int prefixLen = nextDelIgnoreCount,
            suffixLen = nextInsIgnoreCount;

        while (delOk && insOk)
        {
            if (
                !_equivalentsSets.Any(p => p.Contains(delEnum.Current) && p.Contains(insEnum.Current))
            )
            {
                break;
            }

            (delOk, nextDelIgnoreCount) = ValidateCharEnumerator(delEnum);
            (insOk, nextInsIgnoreCount) = ValidateCharEnumerator(insEnum);

            // Counts the matched character plus the ignored characters skipped after it.
            prefixLen += 1 + nextDelIgnoreCount;
            suffixLen += 1 + nextInsIgnoreCount;
        }

        return (prefixLen, suffixLen);
    }

    (bool ok, int skipCount) ValidateCharEnumerator(IEnumerator<char> enumerator)
    {
        int ignoredCount = 0;

        // Stops at the first non-ignored character and leaves it in Current. A false result means
        // the sequence ran out, with trailing ignored characters still counted.
        while (enumerator.MoveNext())
        {
            if (enumerator.Current.IsAnyOf(_targetChars))
            {
                ignoredCount++;
            }
            else
            {
                return (ok: true, skipCount: ignoredCount);
            }
        }

        return (ok: false, skipCount: ignoredCount);
    }

    static bool HasRelevantEdgeChars(string str, CharSet relevantChars) =>
        str.Length > 0
        && (str[0].IsAnyOf(relevantChars) || str[^1].IsAnyOf(relevantChars));

    static (string Prefix, string Middle, string Suffix) SplitTarget(
        string target,
        int prefixLen,
        int suffixLen
    )
    {
        That(target.Length >= prefixLen + suffixLen, "target.Length >= prefixLen + suffixLen");

        var middleLen = target.Length - prefixLen - suffixLen;
        return (
            target[..prefixLen],
            target.Substring(prefixLen, middleLen),
            target[(prefixLen + middleLen)..]
        );
    }

    static SpecialTreatment MakeAffixTag(int dAffixLen, int iAffixLen)
    {
        That(dAffixLen > 0 || iAffixLen > 0, "dAffixLen > 0 || iAffixLen > 0");

        // Any inserted affix text makes this an edit; an affix with only deleted text is a delete.
        return iAffixLen > 0
            ? SpecialTreatment.IgnoredAffixEdit
            : SpecialTreatment.IgnoredAffixDelete;
    }
}
