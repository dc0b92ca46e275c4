/*
 * ToUpper chooses between plain invariant uppercasing and an accent-dropping pass, and
 * IsFrenchFrance makes that choice from the language tag.
 */
using System.Collections.Frozen;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Lornetec.Docx.Layout.Text;

/// <summary>Applies Unicode uppercase mapping to pass text; French (France) capitals drop their accents.</summary>
internal static class CapsTransform
{
    /// <summary>
    /// Keys are lowercase, so lookups use the original text rather than the uppercased copy. A
    /// letter absent here keeps its invariant uppercase form.
    /// </summary>
    static readonly FrozenDictionary<char, char> FrenchFranceBases = new Dictionary<char, char>
    {
        ['à'] = 'A', ['á'] = 'A', ['â'] = 'A', ['è'] = 'E', ['é'] = 'E', ['ê'] = 'E', ['ì'] = 'I', ['í'] = 'I', ['î'] = 'I',
        ['ò'] = 'O', ['ó'] = 'O', ['ô'] = 'O', ['ù'] = 'U', ['ú'] = 'U', ['û'] = 'U', ['ā'] = 'A', ['ă'] = 'A', ['ą'] = 'A',
        ['ć'] = 'C', ['ĉ'] = 'C', ['ċ'] = 'C', ['č'] = 'C', ['ď'] = 'D', ['đ'] = 'D', ['ē'] = 'E', ['ĕ'] = 'E', ['ė'] = 'E',
        ['ę'] = 'E', ['ě'] = 'E', ['ĝ'] = 'G', ['ğ'] = 'G', ['ġ'] = 'G', ['ģ'] = 'G', ['ĥ'] = 'H', ['ħ'] = 'H', ['ĩ'] = 'I',
        ['ī'] = 'I', ['ĭ'] = 'I', ['į'] = 'I', ['ĵ'] = 'J', ['ķ'] = 'K', ['ĺ'] = 'L', ['ļ'] = 'L', ['ľ'] = 'L', ['ŀ'] = 'L',
        ['ł'] = 'L', ['ń'] = 'N', ['ņ'] = 'N', ['ň'] = 'N', ['ŉ'] = 'N', ['ŋ'] = 'N', ['ō'] = 'O', ['ŏ'] = 'O', ['ő'] = 'O',
        ['ŕ'] = 'R', ['ŗ'] = 'R', ['ř'] = 'R', ['ś'] = 'S', ['ŝ'] = 'S', ['ş'] = 'S', ['š'] = 'S', ['ţ'] = 'T', ['ť'] = 'T',
        ['ŧ'] = 'T', ['ũ'] = 'U', ['ū'] = 'U', ['ŭ'] = 'U', ['ů'] = 'U', ['ű'] = 'U', ['ų'] = 'U', ['ŵ'] = 'W', ['ŷ'] = 'Y',
        ['ź'] = 'Z', ['ż'] = 'Z', ['ž'] = 'Z', ['ά'] = 'Α', ['έ'] = 'Ε', ['ή'] = 'Η', ['ί'] = 'Ι', ['ό'] = 'Ο', ['ύ'] = 'Υ',
        ['ώ'] = 'Ω',
    }.ToFrozenDictionary();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string ToUpper(string text, string language)
    {
        if (!IsFrenchFrance(language))
            return text.ToUpperInvariant();
        // Invariant uppercasing maps each UTF-16 char to exactly one char, so index i in upper
        // still lines up with text[i]. Example: "été" becomes "ÉTÉ" and then "ETE".
        var upper = text.ToUpperInvariant().ToCharArray();
        for (var i = 0; i < text.Length; i++)
            if (FrenchFranceBases.TryGetValue(text[i], out var capital))
                upper[i] = capital;
        return new string(upper);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static bool IsFrenchFrance(string language)
    {
        var culture = CultureInfo.GetCultureInfo(language, predefinedOnly: false);
        // Walks from the culture up through its parents until one has LCID 0x40c. The invariant
        // culture has an empty name, which ends the loop, so a chain that never matches returns
        // false.
        while (!string.IsNullOrEmpty(culture.Name))
            if (culture.LCID == 0x40c)
                return true;
            else
                culture = culture.Parent;
        return false;
    }
}
