namespace Lornetec.Utilities.NetStandard.Chars;

/// <summary>
/// Counting of CJK ideographs in text.
/// </summary>
public static class IdeographExtensions
{
    /// <summary>
    /// Number of characters in the CJK unified ideograph blocks (base, extension A, compatibility),
    /// and of surrogate pairs in the supplementary ideographic plane.
    /// </summary>
    public static int CountOfIdeographicCharacters(this string text)
    {
        var count = 0;
        for (var i = 0; i < text.Length; i++)
        {
            var c = text[i];
            if ((c >= '\u4E00' && c <= '\u9FFF') || (c >= '\u3400' && c <= '\u4DBF') || (c >= '\uF900' && c <= '\uFAFF'))
            {
                count++;
            }
            else if (char.IsHighSurrogate(c) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
            {
                var codePoint = char.ConvertToUtf32(c, text[i + 1]);
                if (codePoint >= 0x20000 && codePoint <= 0x3FFFF)
                {
                    count++;
                }
                i++;
            }
        }

        return count;
    }
}
