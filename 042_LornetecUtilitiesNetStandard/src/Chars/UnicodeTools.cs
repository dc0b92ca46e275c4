using System.Globalization;
using System.Text;

namespace Lornetec.Utilities.NetStandard.Chars;

public static class UnicodeTools
{
    /// <summary>
    /// The code point starting at the UTF-16 index, as a string: two characters for a surrogate
    /// pair, one otherwise; empty when the index is past the end.
    /// </summary>
    public static string CodePointAtIndex(string text, int index)
    {
        if (index >= text.Length) return string.Empty;
        if (char.IsHighSurrogate(text[index]) && index + 1 < text.Length && char.IsLowSurrogate(text[index + 1]))
        {
            return text.Substring(index, 2);
        }
        return text.Substring(index, 1);
    }

    /// <summary>
    /// The text with every lone surrogate and unassigned or private-use character written as \uXXXX,
    /// so it can be traced safely.
    /// </summary>
    public static string EscapeInvalidUnicode(string text)
    {
        var builder = new StringBuilder(text.Length);
        for (var i = 0; i < text.Length; i++)
        {
            var character = text[i];
            if (char.IsHighSurrogate(character) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
            {
                builder.Append(character).Append(text[i + 1]);
                i++;
                continue;
            }
            var category = CharUnicodeInfo.GetUnicodeCategory(character);
            if (char.IsSurrogate(character) || category == UnicodeCategory.OtherNotAssigned || category == UnicodeCategory.PrivateUse)
            {
                builder.Append("\\u").Append(((int)character).ToString("X4"));
            }
            else
            {
                builder.Append(character);
            }
        }
        return builder.ToString();
    }
}
