using System.Globalization;

namespace Lornetec.Docx.Format.Numbering.Ordinals
{
    public class HexOrdinal : Ordinal
    {
        public HexOrdinal() : base(OrdinalFormat.Hex)
        {
        }

        /// <summary>
        /// Upper-case hexadecimal digits without prefix: 10 gives "A" and 26 gives "1A".
        /// </summary>
        public override string At(int index)
        {
            return index.ToString("X", CultureInfo.InvariantCulture);
        }
    }
}
