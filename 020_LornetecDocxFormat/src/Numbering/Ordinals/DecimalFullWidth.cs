using System.Globalization;
using System.Linq;

namespace Lornetec.Docx.Format.Numbering.Ordinals
{
    public class DecimalFullWidth : Ordinal
    {
        public DecimalFullWidth() : base(OrdinalFormat.DecimalFullWidth)
        {
        }

        /// <summary>
        /// The decimal digits written with the full-width forms from U+FF10: 12 gives "１２".
        /// </summary>
        public override string At(int index)
        {
            return new string(index.ToString(CultureInfo.InvariantCulture)
                .Select(c => char.IsDigit(c) ? (char)('０' + (c - '0')) : c)
                .ToArray());
        }
    }
}
