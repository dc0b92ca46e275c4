/*
 * Turns an edit script into a flat list of diff atoms by walking its operations in order and
 * consuming the left and right atom arrays with two cursors. Equal runs pair atoms from both
 * sides; delete-insert runs emit left-only atoms, then right-only atoms. The instance is meant for
 * a single call, after which both cursors must have reached the ends of their arrays.
 */
namespace Lornetec.Html.Compare.Comparison.RunContent;

using Lornetec.Collections;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

internal sealed class OperationToDiffAtomConverter
{
    private readonly List<Operation> operations;
    private readonly IAtom[] left;
    private readonly IAtom[] right;
    private readonly List<DiffAtom> diffAtoms;
    private int leftIndex;
    private int rightIndex;

    public OperationToDiffAtomConverter(EditScript editScript, IAtom[] left, IAtom[] right)
    {
        this.operations = editScript.Values.ToList();
        this.left = left;
        this.right = right;
        this.diffAtoms = new List<DiffAtom>();
    }

    public IEnumerable<DiffAtom> ToDifferenceAtoms()
    {
        // A second call finds diffAtoms non-empty and fails here, unless the first call produced
        // no atoms at all.
        Assert.That(!this.diffAtoms.Any(), "OperationToDifferenceAtomConverter is one-shot");

        this.leftIndex = 0;
        this.rightIndex = 0;

        foreach (Operation operation in this.operations) {
            switch (operation) {
                case Equal equal:
                    this.OnEqual(equal);
                    break;

                // Deletions go before insertions, so a run with Del of length 2 and Ins of length
                // 1 yields two left-only atoms, then one right-only atom.
                case DelIns delIns:
                    this.OnDeleteInsert(delIns);
                    this.OnInsert(delIns);
                    break;
            }
        }

        // Every atom on each side must be consumed exactly once; a mismatch means the script's
        // lengths disagree with the arrays.
        Assert.That(this.leftIndex == this.left.Length, "left side out of sync");
        Assert.That(this.rightIndex == this.right.Length, "right side out of sync");

        // Returns the same list instance that the one-shot check above inspects.
        return this.diffAtoms;
    }

    private void OnEqual(Equal operation)
    {
        int count = operation.Eq.Length;

        // Zips equal-length slices at both cursors: Eq.Length 3 at leftIndex 5 and rightIndex 2
        // pairs left[5..7] with right[2..4].
        this.diffAtoms.AddRange(
            new ArraySegment<IAtom>(this.left, this.leftIndex, count).Zip(
                new ArraySegment<IAtom>(this.right, this.rightIndex, count))
                .Apply(static (left, right) => new DiffAtom(left, right)));

        this.leftIndex += count;
        this.rightIndex += count;
    }

    private void OnDeleteInsert(DelIns operation)
    {
        int count = operation.Del.Length;
        if (count == 0) {
            return;
        }

        this.diffAtoms.AddRange(new ArraySegment<IAtom>(this.left, this.leftIndex, count).Select(left => new DiffAtom(left, default)));
        this.leftIndex += count;
    }

    private void OnInsert(DelIns operation)
    {
        int count = operation.Ins.Length;
        if (count == 0) {
            return;
        }

        this.diffAtoms.AddRange(new ArraySegment<IAtom>(this.right, this.rightIndex, count).Select(right => new DiffAtom(default, right)));
        this.rightIndex += count;
    }
}
