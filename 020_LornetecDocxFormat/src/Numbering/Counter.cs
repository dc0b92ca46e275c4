/*
 * Tracks one numbering counter: Reset clears it and can set a start override, and MoveNext begins
 * at that override or the given start, then adds one.
 */
namespace Lornetec.Docx.Format.Numbering;

public sealed class Counter
{
    private int? _zeroIndexedStart;
    private int? _index = null;
    private int? _previousValue = null;

    public bool MoveNext(int start)
    {
        _index = _index is not null ? _index + 1 : (_zeroIndexedStart ?? start);
        
        _previousValue = _index;

        return true;
    }

    public void Reset(int? startValueOverride = default)
    {
        _zeroIndexedStart = startValueOverride;
        _index = default!;
    }

    /// <summary>
    /// Falls back to the last produced value, else 1.
    /// </summary>
    public int Current => _index ?? (_index = _previousValue) ?? 1; 
}
