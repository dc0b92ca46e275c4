/*
 * A cursor over a fixed array of diff operations that starts before the first element. Callers can
 * copy positions, measure the gap between two cursors, look ahead, and merge a run of consecutive
 * DelIns into one.
 */
#nullable enable

using System.Diagnostics.CodeAnalysis;

using Lornetec.Collections;
using Lornetec.Utilities.NetStandard.Extensions;

using Label = Lornetec.Collections.DelInsLabel;

namespace Lornetec.Docx.Compare.Diff.LocalCleanup;

internal class OperationsEnumerator
{
    private readonly Operation[] _operations;

    /// <summary>
    /// Starts at -1, so Current can only be read after a successful MoveNext.
    /// </summary>
    private int _index;

    private OperationsEnumerator(Operation[] operations, int index)
    {
        _operations = operations;
        _index = index;
    }

    public OperationsEnumerator(Operation[] operations) : this(operations, index: -1)
    {
    }

    /// <summary>
    /// The copy shares the array but keeps its own index, so the two cursors move independently.
    /// </summary>
    public OperationsEnumerator Clone() => new OperationsEnumerator(_operations, _index);

    public Operation Current => _operations[_index];

    public bool MoveNext()
    {
        if (_index == _operations.Length - 1) return false;

        _index++;
        return true;
    }

    /// <summary>
    /// Overshooting clamps to the last element and returns false: at index 2 of 5 elements,
    /// MoveNext(3) lands on index 4.
    /// </summary>
    public bool MoveNext(int count)
    {
        if (_index + count >= _operations.Length)
        {
            _index = _operations.Length - 1;
            return false;
        }

        _index += count;
        return true;
    }

    public int DistanceTo(OperationsEnumerator other)
        => System.Math.Abs(_index - other._index);

    /// <summary>
    /// The window starts at the current element, not the one after it.
    /// </summary>
    public List<Operation> PeekNext(int count)
        => _operations.Skip(_index).Take(count).ToList();

    public bool TryPeekNextDelIns([NotNullWhen(true)] out GroupedDelIns? delIns)
    {
        delIns = null;

        // Collects the unbroken DelIns run starting at the current element; fewer than two gives
        // false. Del texts and Ins texts are joined separately, so DelIns(a,x) followed by
        // DelIns(b,y) becomes DelIns(ab,xy) with Count 2.
        var dels = _operations.Skip(_index).TakeWhile(op => op is DelIns).Cast<DelIns>().ToList();
        if (dels.Count <= 1) return false;

        var d = dels.Select(d => d.Del.ToString()).StringConcat();
        var i = dels.Select(d => d.Ins.ToString()).StringConcat();
        delIns = new GroupedDelIns(new DelIns(d, i, label: Label.NONE), dels.Count);
        return true;
    }

    public record GroupedDelIns(DelIns DelIns, int Count);
}
