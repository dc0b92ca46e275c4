namespace Lornetec.Docx.Format.Numbering.Ordinals
{
    public class ChicagoOrdinal : RepeatingArrayOrdinal
    {
        /// <summary>
        /// The four symbols cycled through for this numbering style, in this order.
        /// </summary>
        private static readonly char[] NumberingLetters =
        {
            '*', '†', '‡', 'z'
        };
    }
}
