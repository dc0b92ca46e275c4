/*
 * Supplies the 24 lowercase Greek letters from alpha to omega as the letter set for the lower
 * Greek format.
 */
namespace Lornetec.Docx.Format.Numbering.Ordinals
{
    public class GreekLower : RepeatingArrayOrdinal
    {
        public GreekLower() : base(OrdinalFormat.CustomGreekLower, NumberingLetters)
        {
        }

        private static readonly char[] NumberingLetters =
        {
            'α', 'β', 'γ', 'δ', 'ε', 'ζ', 'η', 'θ', 'ι', 'κ', 'λ', 'μ', 'ν', 'ξ', 'ο', 'π', 'ρ', 'σ', 'τ', 'υ', 'φ', 'χ', 'ψ', 'ω'
        };
    }
}
