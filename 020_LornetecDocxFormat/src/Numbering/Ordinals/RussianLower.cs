/*
 * Supplies 30 lowercase Cyrillic letters, from а to ь and including ё, as the letter set for the
 * Russian lower format.
 */
namespace Lornetec.Docx.Format.Numbering.Ordinals
{
    public class RussianLower : RepeatingArrayOrdinal
    {
        public RussianLower() : base(OrdinalFormat.RussianLower, NumberingLetters)
        {
        }

        private static readonly char[] NumberingLetters =
        {
            'а', 'б', 'в', 'г', 'д', 'е', 'ё', 'ж', 'з', 'и', 'й', 'к', 'л', 'м', 'н', 'о', 'п', 'р', 'с', 'т', 'у', 'ф', 'х', 'ц', 'ч', 'ш', 'щ', 'ъ', 'ы', 'ь'
        };
    }
}
