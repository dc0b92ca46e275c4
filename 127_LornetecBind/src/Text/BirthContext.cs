using System.Text.RegularExpressions;

namespace Lornetec.Bind.Text;

/// <summary>
/// A date preceded by its own label — <c>born on</c>, <c>date of birth</c>, <c>DOB</c> — within
/// the 24 characters before it.
/// </summary>
public static class BirthContext
{
    /// <summary>
    /// \z ties the label to the window's end, so only whitespace may separate it from the date.
    /// Start 10 searches characters 0 to 9.
    /// </summary>
    private static readonly Regex Label = JsRegex.Create(@"(?:\bborn(?: on)?|date of birth:?|\bDOB:?)[\t\n\v\f\r \u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000\ufeff]*\z", RegexOptions.IgnoreCase);
    /// <summary><paramref name="start"/> is an offset in <paramref name="text"/>.</summary>
    public static bool Beside(string text, int start) => Label.IsMatch(text.AsSpan(Math.Max(0, start - 24), start - Math.Max(0, start - 24)));
}
