/*
 * Supplies the 24 uppercase Greek letters from Alpha to Omega as the letter set for the upper
 * Greek format.
 */
namespace Lornetec.Docx.Format.Numbering.Ordinals
{
    public class GreekUpper : RepeatingArrayOrdinal
    {
        public GreekUpper() : base(OrdinalFormat.CustomGreekUpper, NumberingLetters)
        {
        }

        private static readonly char[] NumberingLetters =
        {
            'Α', 'Β', 'Γ', 'Δ', 'Ε', 'Ζ', 'Η', 'Θ', 'Ι', 'Κ', 'Λ', 'Μ', 'Ν', 'Ξ', 'Ο', 'Π', 'Ρ', 'Σ', 'Τ', 'Υ', 'Φ', 'Χ', 'Ψ', 'Ω'
        };
    }
}
