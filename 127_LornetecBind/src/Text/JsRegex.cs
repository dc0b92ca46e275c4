using System.Text.RegularExpressions;

namespace Lornetec.Bind.Text;

/// <summary>
/// ECMAScript-flavoured regex helpers. <see cref="Space"/> spells out the JavaScript \s set explicitly
/// so that every pattern built from it matches the same characters.
/// </summary>
public static class JsRegex
{
    /// <summary>
    /// Under ECMAScript, \w, \d and \s match ASCII only, which is why Space and NonSpace list the
    /// wider JavaScript whitespace set by hand.
    /// </summary>
    public const RegexOptions Options = RegexOptions.ECMAScript | RegexOptions.CultureInvariant;

    public const string Space = @"[\t\n\v\f\r \u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000\ufeff]";

    public const string NonSpace = @"[^\t\n\v\f\r \u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000\ufeff]";

    public const string Name = "[A-Z][a-z]+(?:-[A-Z][a-z]+)?";

    /// <summary>
    /// With ECMAScript set, extra may only add IgnoreCase, Multiline or Compiled; other flags make
    /// the constructor throw.
    /// </summary>
    public static Regex Create(string pattern, RegexOptions extra = RegexOptions.None) => new(pattern, Options | extra);
}
