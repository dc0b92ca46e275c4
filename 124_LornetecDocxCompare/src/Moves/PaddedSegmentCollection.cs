/*
 * Joins segments into one padded atom sequence for a string diff, and maps positions in that
 * string back to document content indices. The constructor takes a padding character from the
 * state and builds the atoms once. While building, it records where each segment starts in the
 * string, which ApproxPositionInDocument later searches.
 */
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Docx.Compare.Moves;

internal sealed class PaddedSegmentCollection : IEnumerable<Segment>
{
    /// <summary>
    /// Entries are appended with increasing atom counts, so the list stays sorted by StringIndex,
    /// which BinarySearch needs.
    /// </summary>
    private readonly List<(int StringIndex, int ContentIndex)> _stringPositionToContentIndex = [];

    private static readonly IComparer<(int StringIndex, int ContentIndex)> PositionComparer =
        Comparer<(int StringIndex, int ContentIndex)>.Create(static (a, b) => a.StringIndex.CompareTo(b.StringIndex));

    private readonly IReadOnlyCollection<Segment> _segments;
    public char PaddingCharacter { get; }
    private readonly Atom[] _atoms;

    public PaddedSegmentCollection(IEnumerable<Segment> segments, ComparisonState state)
    {
        _segments = segments.ToList();
        PaddingCharacter = state.SpecialCharacterManager.GetNextSpecialCharacter();
        _atoms = InitializeAtoms();
    }

    public bool Any() => _segments.Any();

    public Atom[] AsAtoms() => _atoms;

    public string AsString() =>
        _atoms.Select(a => a?.Value ?? PaddingCharacter).StringConcat();

    private Atom[] InitializeAtoms()
    {
        if (!_segments.Any())
        {
            return [];
        }

        List<Atom> atoms = _segments.First().OriginalAtoms.ToList();
        _stringPositionToContentIndex.Add((0, _segments.First().StartCharacterIndex));

        XElement dummyNode = new(DR.dummy);
        Atom padding = Atom.From(PaddingCharacter, dummyNode, new Stack<IReadOnlyXElement>());

        foreach ((Segment segment, Segment next) in _segments.SelectPairwise())
        {
            bool connected =
                segment.EndCharacterIndex + 1 == next.StartCharacterIndex &&
                segment.Depth == next.Depth;

            // Segments that are contiguous and at the same depth get one padding atom between
            // them, others get 50.
            atoms.AddRange(Enumerable.Repeat(padding, connected ? 1 : 50));
            _stringPositionToContentIndex.Add((atoms.Count, next.StartCharacterIndex));
            atoms.AddRange(next.OriginalAtoms);
        }

        atoms.Add(padding);

        return atoms.ToArray();
    }

    public int ApproxPositionInDocument(int index)
    {
        // On a miss, BinarySearch returns the complement of the insertion point, so ~i - 1 is the
        // last segment starting before index. For entries (0,100) and (12,300), index 15 gives
        // insertion point 2, so i is 1 and the result is 300 + 15 - 12 = 303.
        int i = _stringPositionToContentIndex.BinarySearch((index, default), PositionComparer);
        if (i < 0)
        {
            i = ~i - 1;
        }

        Assert.That(i >= 0, "i >= 0");

        (int atomPos, int contentIndex) = _stringPositionToContentIndex[i];
        Assert.That(atomPos <= index, "atomPos <= index");

        return contentIndex + index - atomPos;
    }

    public IEnumerator<Segment> GetEnumerator() => _segments.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
