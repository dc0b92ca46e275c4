/*
 * Lays out a row of math atoms left to right. A first pass turns binary operators into ordinary
 * atoms where their context rules out a binary reading. A second pass places each fragment after
 * the previous one, inserting the inter-atom space that MathSpacing gives for the previous atom's
 * trailing class and this atom's leading class. The composed row reports the first atom's leading
 * class and the last atom's trailing class, so it can itself be spaced as an atom in an enclosing
 * row.
 */
namespace Lornetec.Docx.Layout.Engine.MathLayout;

// A composed node: the laid-out fragment plus the atom classes its leading and trailing
// edges present to neighbours when a row is spaced.
internal readonly record struct MathAtom(MathFragment Frag, MathAtomClass Lead,
    MathAtomClass Trail = MathAtomClass.Ordinary);

internal static class MathAtomList
{
    /// <summary>
    /// Same layout as ComposeRow, but only the fragment is kept and the edge classes are discarded.
    /// </summary>
    public static MathFragment Compose(List<MathAtom> atoms, int level, double emPoints)
        => ComposeRow(atoms, level, emPoints).Frag;

    public static MathAtom ComposeRow(List<MathAtom> atoms, int level, double emPoints)
    {
        var frag = new MathFragment();
        double pos = 0;
        for (int i = 0; i < atoms.Count; i++)
        {
            // This pass rewrites entries of the caller's list in place. Because it runs left to
            // right, a binary atom already demoted here is seen as ordinary by the atom after it.
            if (atoms[i].Lead == MathAtomClass.Binary
                && atoms[i].Trail == MathAtomClass.Binary)
            {
                MathAtomClass? prevClass = i > 0 ? atoms[i - 1].Trail : null;
                MathAtomClass? nextClass = i + 1 < atoms.Count ? atoms[i + 1].Lead : null;
                // A binary atom becomes ordinary when MathSpacing rules so from the previous
                // trailing class, or when nothing follows it. It also becomes ordinary before a
                // relation, closing or punctuation atom. Both of its edges then become Ordinary,
                // since Trail takes its default.
                if (MathSpacing.DemoteBinary(MathAtomClass.Binary, prevClass)
                        == MathAtomClass.Ordinary
                    || nextClass
                        is null or MathAtomClass.Relation or MathAtomClass.Close
                        or MathAtomClass.Punctuation)
                    atoms[i] = new MathAtom(atoms[i].Frag, MathAtomClass.Ordinary);
            }
        }
        MathAtomClass? prev = null;
        foreach (var atom in atoms)
        {
            // No space is added before the first atom.
            if (prev is { } p)
                pos += MathSpacing.Space(p, atom.Lead, level, emPoints);
            frag.Place(atom.Frag, pos, 0);
            pos += atom.Frag.Width;
            // The row's italic correction ends up as the last atom's, because each placement
            // overwrites it.
            frag.ItalicCorrection = atom.Frag.ItalicCorrection;
            prev = atom.Trail;
        }
        frag.Width = pos;
        // An empty row yields a zero-width fragment presenting Ordinary on both edges.
        return atoms.Count == 0
            ? new MathAtom(frag, MathAtomClass.Ordinary)
            : new MathAtom(frag, atoms[0].Lead, atoms[^1].Trail);
    }
}
