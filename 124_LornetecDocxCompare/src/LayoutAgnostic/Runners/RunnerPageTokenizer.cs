using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Lornetec.Docx.Format.Numbering.Ordinals;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Compare.LayoutAgnostic.Runners
{
    /// <summary>
    /// Splits runner paragraph units into tokens (page fields, digit runs and non-digit runs)
    /// and derives a shape key in which page fields and page-number values collapse to <c>#</c>.
    /// </summary>
    internal static class RunnerPageTokenizer
    {
        /// <summary>
        /// The pattern also matches the empty string, since every group can be empty, so callers
        /// check for empty input before relying on a match.
        /// </summary>
        private static readonly Regex RomanNumeralPattern = new Regex(
            "^m{0,4}(cm|cd|d?c{0,3})(xc|xl|l?x{0,3})(ix|iv|v?i{0,3})$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// One token: its <see cref="Text"/>, the (unit, atom) position of each atom it covers,
        /// and whether it is a page field.
        /// </summary>
        public sealed record Token(string Text, IReadOnlyList<(int Unit, int Atom)> Positions, bool IsPageField);

        public static List<Token> Tokenize(IReadOnlyList<ParagraphUnit> units)
        {
            List<Token> tokens = new List<Token>();
            for (int paragraph = 0; paragraph < units.Count; paragraph++)
            {
                // The empty separator token sits between paragraphs, so a run at the end of one
                // paragraph never merges with the start of the next.
                if (paragraph > 0)
                {
                    // Paragraph break: hard separator, never joinable across
                    tokens.Add(new Token("", Array.Empty<(int, int)>(), false));
                }

                IReadOnlyList<ParagraphAtom> atoms = units[paragraph].Atoms;
                int index = 0;
                while (index < atoms.Count)
                {
                    if (atoms[index] is PageFieldAtom pageField)
                    {
                        // A page field is a token of its own, carrying its diff character
                        tokens.Add(new Token(pageField.DiffChar.ToString(), new[] { (paragraph, index) }, true));
                        index++;
                        continue;
                    }

                    // Whitespace and opaque atoms only end a run; they produce no token of their
                    // own.
                    if (char.IsWhiteSpace(atoms[index].Char) || atoms[index].IsOpaque)
                    {
                        index++;
                        continue;
                    }

                    int start = index;
                    // A run holds only digits or only non-digits, so "p12" splits into "p" and
                    // "12" and the digits can compare as a page number.
                    bool isDigit = char.IsDigit(atoms[index].Char);
                    while (index < atoms.Count && !char.IsWhiteSpace(atoms[index].Char)
                        // A page field ends the current run, so it never joins an adjacent token
                        && !atoms[index].IsOpaque && atoms[index] is not PageFieldAtom
                        && (char.IsDigit(atoms[index].Char) == isDigit))
                    {
                        index++;
                    }

                    int end = index;

                    tokens.Add(new Token(
                        new string(Enumerable.Range(start, end - start).Select(k => atoms[k].Char).ToArray()),
                        Enumerable.Range(start, end - start).Select(k => (paragraph, k)).ToList(),
                        false));
                }
            }

            return tokens;
        }

        public static string ShapeKey(IReadOnlyList<ParagraphUnit> units)
        {
            // Page fields and page-number values both become "#", so "Page 3" and "Page iv" give
            // the same key, "Page #".
            string shape = Tokenize(units)
                .Select(token => token.IsPageField || IsPageNumberValue(token.Text) ? "#" : token.Text)
                .StringJoin(" ");
            // Opaque atoms have no text, so their diff characters are appended to keep
            // otherwise text-identical units apart
            string tail = units.SelectMany(unit => unit.Atoms)
                .Where(atom => atom.IsOpaque && atom.IsDiffable && atom is not PageFieldAtom)
                .Select(atom => atom.DiffChar)
                .StringConcat();
            // The record separator keeps the opaque tail from running into the text, and units
            // with no opaque atoms keep the plain shape.
            return tail.Length == 0 ? shape : $"{shape}\u001e{tail}";
        }

        /// <summary>
        /// A page-number value: a non-empty run of digits and <c>.</c>, or a roman numeral
        /// (case-insensitive); a lone <c>.</c> is not one.
        /// </summary>
        public static bool IsPageNumberValue(string token) =>
            token.Length > 0 && (token.All(c => char.IsDigit(c) || c == '.')
                || RomanNumeralPattern.IsMatch(token))
                    && token != ".";

        /// <summary>
        /// The number format a value is written in: decimal for all digits, roman for a roman
        /// numeral, letter for other all-letter values (upper case when every character is upper
        /// case); <c>null</c> otherwise.
        /// </summary>
        public static OrdinalFormat? ClassifyNumberFormat(string value)
        {
            if (value.Length == 0) return null;
            // Checking digits before the roman pattern keeps the empty match out, because empty
            // input has already returned null.
            if (value.All(char.IsDigit)) return OrdinalFormat.Decimal;
            // A roman match takes precedence, so "i", "v" or "x" count as roman and not as
            // letters; mixed case such as "Iv" counts as lower.
            if (RomanNumeralPattern.IsMatch(value)) return value.All(char.IsUpper) ? OrdinalFormat.UpperRoman : OrdinalFormat.LowerRoman;
            if (!value.All(char.IsLetter)) return null;
            return value.All(char.IsUpper) ? OrdinalFormat.UpperLetter : OrdinalFormat.LowerLetter;
        }

        /// <summary>
        /// The number a token spells as an integer or a roman numeral, or <c>null</c> when it is neither.
        /// </summary>
        public static int? Decode(string token)
        {
            // Digit strings are handled by int.TryParse first, so any value the roman pattern
            // would also accept never reaches the table.
            if (int.TryParse(token, out int number)) return number;
            if (!RomanNumeralPattern.IsMatch(token))
            {
                return null;
            }

            // The roman pattern only admits these seven letters in either case, so after lowering,
            // every lookup finds its key.
            Dictionary<char, int> values = new Dictionary<char, int> { ['i'] = 1, ['v'] = 5, ['x'] = 10, ['l'] = 50, ['c'] = 100, ['d'] = 500, ['m'] = 1000 };
            string lower = token.ToLowerInvariant();
            int result = 0;
            for (int i = 0; i < lower.Length; i++)
            {
                int v = values[lower[i]];
                // A symbol followed by a larger one is subtracted: "xiv" gives 10 - 1 + 5 = 14. An
                // empty match gives 0.
                result += i + 1 < lower.Length && values[lower[i + 1]] > v ? -v : v;
            }

            return result;
        }
    }
}
