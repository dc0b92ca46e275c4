using System.Collections.Generic;

namespace Lornetec.Docx.Format.Numbering.Ordinals
{
    /// <summary>
    /// Ordinal words: "First", "Second", ..., "Twenty-first", "Three hundred forty-second". The
    /// words are those of CardinalText with the last one turned into its ordinal form, so the same
    /// limit of 1000 applies.
    /// </summary>
    public class OrdinalText : Ordinal
    {
        private static readonly CardinalText Cardinal = new();

        /// <summary>
        /// Number words whose ordinal is not simply the word plus "th" (the tens ending in "y" are
        /// handled separately).
        /// </summary>
        private static readonly Dictionary<string, string> IrregularOrdinals = new()
        {
            { "one", "first" },
            { "two", "second" },
            { "three", "third" },
            { "five", "fifth" },
            { "eight", "eighth" },
            { "nine", "ninth" },
            { "twelve", "twelfth" },
        };

        public OrdinalText() : base(OrdinalFormat.OrdinalText)
        {
        }

        public override string At(int index)
        {
            var cardinal = Cardinal.At(index);

            // The last word follows the last space or hyphen: "Twenty-one" ends in "one".
            var start = cardinal.LastIndexOfAny(new[] { ' ', '-' }) + 1;
            var lastWord = cardinal.Substring(start);
            var lower = lastWord.ToLowerInvariant();

            string ordinal;
            if (IrregularOrdinals.TryGetValue(lower, out var irregular))
            {
                ordinal = irregular;
            }
            else if (lower.EndsWith("y"))
            {
                // Twenty gives twentieth.
                ordinal = lower.Substring(0, lower.Length - 1) + "ieth";
            }
            else
            {
                ordinal = lower + "th";
            }

            // A capital first letter stays capital: "One" gives "First".
            if (lastWord.Length > 0 && char.IsUpper(lastWord[0]))
            {
                ordinal = char.ToUpperInvariant(ordinal[0]) + ordinal.Substring(1);
            }

            return cardinal.Substring(0, start) + ordinal;
        }
    }
}
