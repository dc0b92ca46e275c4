using System.Globalization;
using System.Linq;

namespace Lornetec.Docx.Format.Numbering.Ordinals
{
    public class IdeographDigital : Ordinal
    {
        /// <summary>
        /// One ideograph per decimal digit, zero first.
        /// </summary>
        private static readonly char[] Digits =
        {
            '〇', '一', '二', '三', '四', '五', '六', '七', '八', '九'
        };

        public IdeographDigital() : base(OrdinalFormat.IdeographDigital)
        {
        }

        /// <summary>
        /// Digit by digit, without place words: 10 gives "一〇" and 25 gives "二五".
        /// </summary>
        public override string At(int index)
        {
            return new string(index.ToString(CultureInfo.InvariantCulture)
                .Select(c => char.IsDigit(c) ? Digits[c - '0'] : c)
                .ToArray());
        }
    }
}
