namespace Lornetec.Utilities.NetStandard.Chars;

/// <summary>
/// An inclusive range of UTF-16 code units, enumerated lazily from the lower to the upper end.
/// </summary>
public class UnicodeRange : IEnumerable<char>
{
    /// <summary>
    /// The Basic Multilingual Plane from U+1000 up, where every character is one UTF-16 code unit.
    /// </summary>
    public static UnicodeRange BasicMultilingualPlane => new('\u1000', '\uFFFF');

    private readonly char _lower;
    private readonly char _upper;

    private UnicodeRange(char lower, char upper)
    {
        _lower = lower;
        _upper = upper;
    }

    public IEnumerator<char> GetEnumerator() =>
        Enumerable.Range(_lower, _upper - _lower + 1).Select(i => (char)i).GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}
