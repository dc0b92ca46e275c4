/*
 * Tests labeled text elements, strings or single characters against a set of character variants or
 * against a per-character predicate. The predicate check flattens separators and words into their
 * characters and requires every one to pass. The variant check joins element texts and requires
 * the result to be exactly one variant character. The read-only collections at the end supply the
 * variant sets callers pass in.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using static Lornetec.PDF.PDFium.PDFiumDocument;

namespace Lornetec.PDF.PDFiumTextExtraction
{
    public static class CharComparisonChecks
    {
        private static readonly ReadOnlyCollection<char> IgnorableHyphensChars = new ReadOnlyCollection<char>(new List<char> { '­', '\x02' }); // single soft hyphen, STX
        private static readonly ReadOnlyCollection<char> HyphenVariantsChars = new ReadOnlyCollection<char>(new List<char> { '\x02', '­', '-' }); // STX, single soft hyphen, hyphen-minus

        private static readonly ReadOnlyCollection<char> BulletPointVariantsChars = new ReadOnlyCollection<char>(new List<char> { '•', '●' });

        public static bool Is(IEnumerable<LabeledTextElement> input, Func<TextCharacter, bool> predicate)
        {
            // A separator gives its single character, a word gives its characters, and any other
            // element type gives none.
            foreach (var tch in input.SelectMany(
                    a =>
                    {
                        if (a.TextElement is SeparatorFromCharacter separator)
                        {
                            return new[] { separator.TextCharacter };
                        }

                        return a.TextElement is Word wo
                            ? wo.Characters
                            : Array.Empty<TextCharacter>();
                    }))
            {
                // Returns at the first failing character, so input with no characters at all falls
                // through to true.
                if (!predicate(tch))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The running text is checked after each append. For example, texts "" then "-" with
        /// HyphenVariants: the empty prefix is skipped, then "-" matches, giving true. Texts "-"
        /// and "-" fail at "--". Input that is empty, or whose texts are all empty, gives false.
        /// </summary>
        public static bool Is(IEnumerable<LabeledTextElement> input, ReadOnlyCollection<char> variants)
        {
            var sequence = new StringBuilder();
            string s;
            foreach (var element in input)
            {
                sequence.Append(element.TextElement.Text);
                s = sequence.ToString();
                if (!string.IsNullOrEmpty(s) && !Is(s, variants))
                {
                    return false;
                }
            }

            s = sequence.ToString();
            return !string.IsNullOrEmpty(s)
                   && Is(s, variants);
        }

        public static bool Is(string s, IEnumerable<char> variants)
        {
            // Strings of any other length fail, including empty ones.
            return s.Length == 1
                   && Is(s[0], variants);
        }

        public static bool Is(char inputChar, IEnumerable<char> variants)
        {
            return variants.Any(x => x.Equals(inputChar));
        }

        public static ReadOnlyCollection<char> IgnorableHyphens => IgnorableHyphensChars;
        public static ReadOnlyCollection<char> HyphenVariants => HyphenVariantsChars;
        public static ReadOnlyCollection<char> BulletPointVariants => BulletPointVariantsChars;
    }
}
