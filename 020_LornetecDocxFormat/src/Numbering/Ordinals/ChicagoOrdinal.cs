/*
 * Supplies four note symbols, the asterisk, dagger, double dagger and section sign, as the Chicago
 * letter set.
 */
namespace Lornetec.Docx.Format.Numbering.Ordinals
{
    public class ChicagoOrdinal : RepeatingArrayOrdinal
    {
        public ChicagoOrdinal() : base(OrdinalFormat.Chicago, NumberingLetters)
        {
        }

        private static readonly char[] NumberingLetters =
        {
            '*', '†', '‡', '§'
        };
    }
}
