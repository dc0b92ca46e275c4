namespace Lornetec.Docx.Format.Numbering.Ordinals
{
    public class RussianUpper : RepeatingArrayOrdinal
    {
        public RussianUpper() : base(OrdinalFormat.RussianUpper, NumberingLetters)
        {
        }

        /// <summary>
        /// The capitals of the RussianLower letters, in the same order; the base class repeats them
        /// once the index runs past the end of this array of 30.
        /// </summary>
        private static readonly char[] NumberingLetters =
        {
            'А', 'Б', 'В', 'Г', 'Д', 'Е', 'Ё', 'Ж', 'З', 'И', 'Й', 'К', 'Л', 'М', 'Н', 'О', 'П', 'Р', 'С', 'Т', 'У', 'Ф', 'Х', 'Ц', 'Ч', 'Ш', 'Щ', 'Ъ', 'Ы', 'Ь'
        };
    }
}
