using System.Collections.Generic;
using System.Linq;
using Lornetec.Collections;

namespace Lornetec.Docx.Compare.Diff.SpecialHandling;

/// <summary>
/// A general solution for tagging w:ins and w:del runs that deal with specific characters.
/// </summary>
internal class CharacterTagger(IReadOnlyCharSet targets, SpecialTreatment tag)
    : IDelInsTagger,
        IDelInsFilter
{
    /// <summary>
    /// A general solution for tagging w:ins and w:del runs that deal with specific characters.
    /// </summary>
    public CharacterTagger(char[] targets, SpecialTreatment tag)
        : this(new CharSet(targets), tag) { }

    /// <summary>
    /// A second copy of the target set is made here, so later changes to the caller's set do not
    /// affect tagging.
    /// </summary>
    private readonly CharSet _targetChars = new(targets);
    private readonly SpecialTreatment _tag = tag;

    public IEnumerable<TaggedDelIns> Tag(TaggedDelIns delIns)
    {
        var s = delIns.Ins;
        var d = delIns.Del;

        // One target character in either the inserted or the deleted text is enough; the tag is
        // ORed with any existing tag rather than replacing it.
        if (s.Any(ch => _targetChars.Contains(ch)) || d.Any(ch => _targetChars.Contains(ch)))
        {
            yield return delIns with
            {
                Tag = _tag | delIns.Tag,
            };
        }
        else
        {
            yield return delIns;
        }
    }

    /// <summary>
    /// True when the deleted or the inserted text holds a target character, as in <see cref="Tag"/>.
    /// </summary>
    public bool AppliesTo(TaggedDelIns delIns) =>
        delIns.Ins.Any(ch => _targetChars.Contains(ch)) || delIns.Del.Any(ch => _targetChars.Contains(ch));

    public IReadOnlyCharSet GetTargetChars()
    {
        return _targetChars;
    }
}
