namespace Lornetec.Docx.RedlineSideBySide;

using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Xml;

using OoxmlW = Schema.XNames.W;

/// <summary>
/// Pairs the "moved" fragments of each move with their counterparts on the other side and assigns each run of paired
/// or unpaired fragments its own change group with a "MoveSlot", so it may be placed adjacent to its other half.
/// </summary>
internal static class MoveParts
{
    /// <param name="paragraphs">Rewritten paragraph elements in row order.</param>
    /// <param name="atomsByParagraph">Every atom seen in the cell, either base or compare, by paragraph.</param>
    /// <param name="groups">Every change group of the cell, keyed by ID.</param>
    /// <param name="moveNames">Name of the move each <c>w:moveFrom</c>/<c>w:moveTo</c> element belongs to.</param>
    public static void Apply(
        IReadOnlyList<(string, XElement)> paragraphs,
        Dictionary<XElement, List<Atom>> atomsByParagraph,
        Dictionary<int, ChangeGroup> groups,
        IReadOnlyDictionary<XElement, string> moveNames)
    {
        //  (1.) Find which insertions and deletions lie in a "moveFromRange"/"moveToRange"
        Dictionary<XElement, (string name, bool to)> ranges = paragraphs
            .Select(p => p.Item2.AncestorsAndSelf().Last())
            .Distinct()
            .SelectMany(MoveRanges)
            .ToDictionary(
                kv => kv.Key,
                kv => kv.Value);

        //  (2.) Partition move fragments by move name
        Dictionary<string, List<Ref>> byFrom = [];
        Dictionary<string, List<Ref>> byTo = [];

        foreach ((string _, XElement para) in paragraphs)
        {
            // Fallback content is skipped so that moved text inside it is not paired a second
            // time.
            if (ParagraphAtoms.IsInFallback(para))
            {
                continue;
            }

            List<Atom> parent = atomsByParagraph[para];
            (string? left, string? right) = LeafRanges(para, parent, moveNames);

            for (int i = 0; i < parent.Count; i++)
            {
                Atom atom = parent[i];

                (string? key, bool to) =
                    atom.Kind switch
                    {
                        SpanKind.MoveFrom => (MoveNameOf(atom, moveNames), false),
                        SpanKind.MoveTo => (MoveNameOf(atom, moveNames), true),
                        SpanKind.Delete or SpanKind.Insert when EnclosingRange(atom, ranges) is { } found => found,

                        SpanKind.Delete or SpanKind.Insert when right is not null => (right, true),
                        SpanKind.Delete when left is not null => (left, false),

                        _ => (null, false),
                    };

                if (key is null)
                {
                    continue;
                }

                //  (2.a.) Insertions only take part on the move-to side
                if (to || atom.Kind != SpanKind.Insert)
                {
                    Dictionary<string, List<Ref>> target = to ? byTo : byFrom;
                    if (!target.TryGetValue(key, out List<Ref>? list))
                    {
                        target[key] = list = [];
                    }

                    list.Add(new(para, i));
                }
            }
        }

        //  (3.) Pair the fragments of each move found on both sides
        List<Ref> toMove = [];
        Dictionary<int, string> toMoveInGroup = [];

        foreach ((string key, List<Ref> toRefs) in byTo)
        {
            if (byFrom.TryGetValue(key, out List<Ref>? fromRefs))
            {
                ReplaceGroups(key, fromRefs, toRefs, atomsByParagraph, groups, toMove, toMoveInGroup);
            }
        }

        //  (4.) Remove deleted fragments taken into a move
        foreach (Ref r in toMove.OrderByDescending(r => r.Index))       // Highest index first
        {
            (XElement p, int i) = r;
            // Indexes are removed from the highest down, so each RemoveAt leaves the lower indexes
            // still queued for the same paragraph valid. This relies on no Ref being queued twice.
            atomsByParagraph[p].RemoveAt(i);
        }

        // Groups that lost every atom to removal or regrouping still get the move name. Their Move
        // is cleared so they take no slot.
        HashSet<int> survivors = atomsByParagraph.Values.SelectMany(atoms => atoms.Select(a => a.Group)).ToHashSet();
        foreach (var (g, name) in toMoveInGroup)
        {
            if (!survivors.Contains(g))
            {
                groups[g] = groups[g] with
                {
                    MoveName = name,
                    Move = null,
                };
            }
        }
    }

    /// <summary>
    /// Aligns the move-to fragments with the move-from fragments by their text and gives each run of paired or
    /// unpaired fragments its own change group, with a <see cref="MoveSlot"/> ordering it within the move.
    /// </summary>
    private static void ReplaceGroups(
        string key,
        IReadOnlyList<Ref> moveFrom,
        IReadOnlyList<Ref> moveTo,
        Dictionary<XElement, List<Atom>> atoms,
        Dictionary<int, ChangeGroup> all,
        List<Ref> toMove,
        Dictionary<int, string> toMoveInGroup)
    {
        //  (1.) Collect the fragments to align
        int[] indexes = moveFrom.Select((r, i) => (r, i))
            .Where(x => AtomAt(x.r).Kind == SpanKind.MoveFrom)         // Only *Move-From* changes
            .Select(x => x.i)
            .ToArray();

        Ref[] tbl = moveTo
            .Where(r => AtomAt(r).Kind != SpanKind.Insert)   // Exclude *Insert* fragments
            .ToArray();

        // Without at least one true move-from and one true move-to fragment there is nothing to
        // align, and the groups stay as they are.
        if (indexes.Length == 0 || !tbl.Any(r => AtomAt(r).Kind == SpanKind.MoveTo))
        {
            return;
        }

        //  (2.) Map each fragment in "tbl" to the index of its aligned move-from fragment, or -1
        int[] alignment = TextAligner.Align(
            new string(tbl.Select(r => AtomAt(r).Value).ToArray()),
            new string(indexes.Select(i => AtomAt(moveFrom[i]).Value).ToArray()));

        Dictionary<Ref, int> corresponding = tbl
            .Select((r, k) => (r, k))
            .ToDictionary(x => x.r, x => alignment[x.k] < 0 ? -1 : indexes[alignment[x.k]]);

        //  (3.) Iterate each record in join sequence
        List<(EntryMode mode, Ref? from, Ref? to, XElement paragraph, Ref? seed)> entries = [];

        XElement paragraph = moveTo[0].Paragraph;
        int cursor = 0;

        int[] forwardPos = new int[moveTo.Count];
        // Walking backwards, forwardPos[i] becomes the move-from index of the nearest matched
        // fragment after i, or moveFrom.Count if none follows. For example, with matches at moveTo
        // 1→3 and 4→6 and five move-to fragments, forwardPos is [3,6,6,6,Count].
        int next = moveTo.Count - 1, pos = moveFrom.Count;        // Forward: index of the next matched move-from record
        while (next >= 0)
        {
            forwardPos[next] = pos;
            if (corresponding.TryGetValue(moveTo[next], out int foundPos) && foundPos >= 0)
            {
                pos = foundPos;
            }

            next--;
        }

        int state = -1;
        for (int i = 0; i < moveTo.Count; i++)
        {
            Ref atom = moveTo[i];
            // On entering a new move-to paragraph after a match, unmatched move-from fragments
            // left in the paragraph of the last match are flushed first. They stop at the next
            // match, so they stay beside the text they came from.
            if (atom.Paragraph != paragraph && state >= 0)
            {
                int until =
                    corresponding.TryGetValue(atom, out int foundPos) && foundPos >= 0 ?
                        foundPos :
                        forwardPos[i];

                while (cursor < until && moveFrom[cursor].Paragraph == moveFrom[state].Paragraph)
                {
                    entries.Add((EntryMode.FromOnly, moveFrom[cursor++], null, paragraph, null));
                }
            }

            paragraph = atom.Paragraph;
            Atom part = AtomAt(atom);
            switch (part.Kind)
            {
                case SpanKind.Insert:
                    FlushFrom(forwardPos[i]);
                    entries.Add((EntryMode.ToOnly, null, atom, paragraph, null));
                    break;

                default:
                    // Every non-Insert fragment of moveTo is in tbl, so this lookup never misses.
                    // Unmatched fragments map to -1, which always falls below the cursor.
                    int index = corresponding[atom];
                    // A move-from fragment already passed by the cursor cannot be paired again
                    // without reordering. A move-to fragment then stands alone, and a deleted
                    // fragment stays where it is, in its own group.
                    if (index < cursor)
                    {
                        if (part.Kind == SpanKind.MoveTo)
                        {
                            FlushFrom(forwardPos[i]);
                            entries.Add((EntryMode.ToOnly, null, atom, paragraph, null));
                        }

                        break;
                    }

                    if (part.Kind == SpanKind.Delete)
                    {
                        toMove.Add(atom);
                        toMoveInGroup.TryAdd(part.Group, key);
                    }

                    FlushFrom(index);
                    if (part.Kind != SpanKind.MoveTo)
                    {
                        // A deletion matched to move-from text keeps only the move-from side. The
                        // deletion itself is removed in step (4) of Apply, and its origin is
                        // carried over through the seed.
                        entries.Add((EntryMode.FromOnly, moveFrom[index], null, paragraph, atom));      // Move-From
                    }
                    else
                    {
                        entries.Add((EntryMode.Paired, moveFrom[index], atom, paragraph, atom));        // Move-To
                    }

                    cursor = index + 1;
                    state = index;

                    break;
            }
        }

        // Move-from fragments after the last match are emitted at the end, in the last move-to
        // paragraph.
        FlushFrom(moveFrom.Count);

        //  (4.) Assemble "MoveSlot"s and pair groups
        List<XElement> order = moveTo.Select(r => r.Paragraph).Distinct().ToList();
        // Each new group copies the change group of the first move-to fragment in its paragraph.
        // Only Id, MoveName, Deltas and Move are then overridden.
        Dictionary<XElement, ChangeGroup> slots = order.ToDictionary(p => p, p => all[AtomAt(moveTo.First(d => d.Paragraph == p)).Group]);

        int count = 0;
        (EntryMode mode, XElement paragraph)? previous = null;
        int group = 0;

        foreach (var (mode, fromRef, toRef, par, seed) in entries)
        {
            bool split = mode != EntryMode.Paired;

            // A new group begins whenever the entry switches between paired and one-sided, or the
            // paragraph changes. As a result, one group never mixes paired and split fragments or
            // spans paragraphs.
            if (previous is not { } prev || (prev.mode != EntryMode.Paired) != split || prev.paragraph != par)
            {
                // The search starts at all.Count + 1 and steps up past any ID already taken, since
                // existing IDs need not be dense.
                group = all.Count + 1;          // "ChangeGroup.Id" must be unique
                while (all.ContainsKey(group))
                {
                    group++;
                }

                all[group] = slots[par] with
                {
                    Id = group,
                    MoveName = key,
                    Deltas = null,
                    Move = new MoveSlot(order.IndexOf(par), count++, split),
                };
            }

            previous = (mode, par);

            foreach (Ref? r in new Ref?[] { fromRef, toRef })
            {
                if (r is not Ref addr)
                {
                    continue;
                }

                Atom atom = AtomAt(addr);
                // The atom's former group is recorded so that, if nothing is left in it
                // afterwards, Apply can mark it with the move name.
                toMoveInGroup.TryAdd(atom.Group, key);

                List<Atom> row = atoms[addr.Paragraph];
                int index = addr.Index;

                row[index] = atom with
                {
                    Group = group,
                    Kind = mode == EntryMode.FromOnly && atom.Kind == SpanKind.MoveFrom ? SpanKind.Delete : atom.Kind,
                    Alias = fromRef is { } ra && addr == ra && seed is { } rs ? RevisionProjector.Origin(AtomAt(rs)) : atom.Alias,
                };
            }
        }

        Atom AtomAt(Ref r)
        {
            return atoms[r.Paragraph][r.Index];
        }

        void FlushFrom(int until)
        {
            while (cursor < until)
            {
                entries.Add((EntryMode.FromOnly, moveFrom[cursor++], null, paragraph, null));
            }
        }
    }

    /// <param name="atom">The atom whose enclosing <c>w:moveFrom</c>/<c>w:moveTo</c> element is looked up</param>
    /// <param name="moveNames">Move name of each <c>w:moveFrom</c>/<c>w:moveTo</c> element</param>
    private static string? MoveNameOf(Atom atom, IReadOnlyDictionary<XElement, string> moveNames)
    {
        return atom.Source.Ancestors().FirstOrDefault(e => e.Name == OoxmlW.moveFrom || e.Name == OoxmlW.moveTo) is { } element && moveNames.TryGetValue(element, out string? name) ? name : null;
    }

    /// <param name="atom">The atom whose enclosing <c>w:ins</c>/<c>w:del</c> element is looked up</param>
    /// <param name="ranges">Each <c>w:ins</c>/<c>w:del</c> element lying in a move range, to that range</param>
    private static (string? name, bool to)? EnclosingRange(Atom atom, IReadOnlyDictionary<XElement, (string name, bool to)> ranges) =>
        atom.Source.Ancestors().FirstOrDefault(n => n.Name == OoxmlW.ins || n.Name == OoxmlW.del) is { } e && ranges.TryGetValue(e, out var c) ? c : null;

    private static IEnumerable<KeyValuePair<XElement, (string name, bool to)>> MoveRanges(XElement root)
    {
        Dictionary<string, (string name, bool to)> open = [];
        foreach (XElement element in root.Descendants())
        {
            string? id = element.Attribute(OoxmlW.id)?.Value;

            if ((element.Name == OoxmlW.moveFromRangeStart || element.Name == OoxmlW.moveToRangeStart)
                    && id is not null && element.Attribute(OoxmlW.name)?.Value is { } name)
            {
                open[id] = (name, element.Name == OoxmlW.moveToRangeStart);
            }
            else if ((element.Name == OoxmlW.moveFromRangeEnd || element.Name == OoxmlW.moveToRangeEnd)
                    && id is not null)
            {
                open.Remove(id);
            }
            else if ((element.Name == OoxmlW.ins || element.Name == OoxmlW.del) && open.Count > 0)
            {
                // When ranges nest, the range opened last is used, because Dictionary enumeration
                // keeps insertion order as long as nothing has been removed.
                yield return new(element, open.Values.Last());
            }
        }
    }

    /// <summary>
    /// For a paragraph present on one side only, whose moved content all belongs to a single move of that side and
    /// whose other content is only inserted or deleted, return that move's name as "left" or "right"; otherwise nulls.
    /// </summary>
    private static (string? left, string? right) LeafRanges(XElement paragraph, IReadOnlyList<Atom> atoms, IReadOnlyDictionary<XElement, string> moveNames)
    {
        bool left = paragraph.Attribute(Schema.DR.leftParaId) is not null;
        bool right = paragraph.Attribute(Schema.DR.rightParaId) is not null;

        // A paragraph with both IDs or neither is not one-sided, so nothing is inferred for it.
        if (left == right)
        {
            return (null, null);
        }

        // Determine the one "moveFrom"/"moveTo" the moved content belongs to
        string?[] moveNamesVisible = atoms
            .Where(a => a.Kind is SpanKind.MoveFrom or SpanKind.MoveTo)
            .ToArray()
            .Select(a => MoveNameOf(a, moveNames))
            .Distinct()
            .ToArray();
        // Inference only happens when every moved atom shares a single known move and comes from
        // the paragraph's own side.
        if (moveNamesVisible.Length != 1 || moveNamesVisible[0] is null
            || atoms.Any(a => a.Kind is not SpanKind.Insert and not SpanKind.Delete &&
                                a.Kind != (left ? SpanKind.MoveFrom : SpanKind.MoveTo)))
        {
            return (null, null);
        }

        return left ? (moveNamesVisible[0], null) : (null, moveNamesVisible[0]);
    }

    private enum EntryMode
    {
        Paired = 0,
        FromOnly = 1,
        ToOnly = 2,
    }

    private readonly record struct Ref(XElement Paragraph, int Index);
}
