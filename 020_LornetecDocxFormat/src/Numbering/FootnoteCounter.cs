/*
 * Counts footnotes across sections: CurrentOffset counts within the current section, and
 * StartSection adds it to a running total, so Current keeps counting across sections.
 */
namespace Lornetec.Docx.Format.Numbering;

public sealed class FootnoteCounter
{
    private int _indexSum;
    private int _currentOffset;

    public int CurrentOffset
    {
        get => _currentOffset;
        private set => _currentOffset = value;
    }

    public bool MoveNext()
    {
        CurrentOffset += 1;
        
        return true;
    }

    public void StartSection()
    {
        _indexSum = _indexSum + CurrentOffset;
        CurrentOffset = 0;
    }

    public int Current => _indexSum + CurrentOffset; 
}
