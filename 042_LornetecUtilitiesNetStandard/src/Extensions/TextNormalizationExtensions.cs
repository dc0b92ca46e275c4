using System.Text;
using System.Text.RegularExpressions;

namespace Lornetec.Utilities.NetStandard.Extensions;

/// <summary>
/// Unicode normalization that tolerates text which cannot be normalized, and regex match helpers.
/// </summary>
public static class TextNormalizationExtensions
{
    /// <summary>
    /// Normalizes to form C; text the framework refuses to normalize (for example a lone surrogate)
    /// is returned unchanged instead of throwing.
    /// </summary>
    public static string TolerantNormalize(this string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }

        try
        {
            return text.IsNormalized(NormalizationForm.FormC) ? text : text.Normalize(NormalizationForm.FormC);
        }
        catch (System.ArgumentException)
        {
            return text;
        }
    }

    /// <summary>The longest of the matches (the first one when several have that length), or null when there are none.</summary>
    public static Match LongestMatch(this MatchCollection matches)
    {
        Match longest = null;
        foreach (Match match in matches)
        {
            if (longest == null || match.Length > longest.Length)
            {
                longest = match;
            }
        }

        return longest;
    }
}
