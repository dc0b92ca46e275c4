/*
 * Holds per-atom move data as read-only lookups: each tagged atom's move id, direction and role,
 * plus a list of atoms recorded against an atom for DelBefore. Both lookups return null for atoms
 * without an entry, and Empty is built from empty dictionaries.
 */
namespace Lornetec.Docx.Compare.LayoutAgnostic;

using System.Collections.Generic;

internal readonly record struct MoveTag(int MoveId, bool IsFrom, MoveAtomRole Role);

internal sealed class MoveMap
{
    private static readonly IReadOnlyDictionary<ParagraphAtom, IReadOnlyList<ParagraphAtom>> s_emptyDelBefore =
        new Dictionary<ParagraphAtom, IReadOnlyList<ParagraphAtom>>();

    public static readonly MoveMap Empty = new(
        new Dictionary<ParagraphAtom, MoveTag>(),
        s_emptyDelBefore);

    private readonly IReadOnlyDictionary<ParagraphAtom, MoveTag> _tags;
    private readonly IReadOnlyDictionary<ParagraphAtom, IReadOnlyList<ParagraphAtom>> _delBefore;

    public MoveMap(
        IReadOnlyDictionary<ParagraphAtom, MoveTag> tags,
        IReadOnlyDictionary<ParagraphAtom, IReadOnlyList<ParagraphAtom>> delBefore)
    {
        _tags = tags;
        _delBefore = delBefore;
    }

    /// <summary>
    /// Only the tag dictionary decides emptiness, so a map that has DelBefore entries but no tags
    /// still reports itself as empty.
    /// </summary>
    public bool IsEmpty => _tags.Count == 0;

    public MoveTag? TagFor(ParagraphAtom atom) => _tags.TryGetValue(atom, out MoveTag t) ? t : null;

    public IReadOnlyList<ParagraphAtom>? DelBefore(ParagraphAtom atom) => _delBefore.TryGetValue(atom, out IReadOnlyList<ParagraphAtom>? list) ? list : null;
}
