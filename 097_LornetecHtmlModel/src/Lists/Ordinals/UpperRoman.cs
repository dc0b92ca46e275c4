/*
 * Formats list ordinals as upper-case Roman numerals, falling back to plain decimal digits when a
 * value is out of range.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Lornetec.Html.Model.Lists.Ordinals
{
    internal class UpperRoman : Ordinal
    {
        public UpperRoman() : base(OrdinalFormat.UpperRoman)
        {
        }

        /// <summary>
        /// The index is passed straight to ToRoman with no offset applied.
        /// </summary>
        public override string At(int index)
        {
            return ToRoman(index);
        }

        internal static string ToRoman(int number)
        {
            // Only 1 to 3999 can be written with these symbols. Any other value, such as 0 or
            // 4000, is returned as an invariant-culture decimal string.
            if ((number < 1) || (number > 3999))
            {
                return number.ToString(CultureInfo.InvariantCulture);
            }

            return GetRomanNumeral(number);

            // Greedy recursion: each call takes the largest value that fits, emits its symbol and
            // recurses on the remainder. The subtractive pairs (900, 400, 90, 40, 9, 4) come right
            // after their larger neighbour. For example, 1994 gives M, then 994 gives CM, 94 gives
            // XC and 4 gives IV, which produces "MCMXCIV".
            static string GetRomanNumeral(int a)
            {
                string b;
                if (a >= 1000)
                {
                    b = "M" + GetRomanNumeral(a - 1000);
                }
                else if (a >= 900)
                {
                    b = "CM" + GetRomanNumeral(a - 900);
                }
                else if (a >= 500)
                {
                    b = "D" + GetRomanNumeral(a - 500);
                }
                else if (a >= 400)
                {
                    b = "CD" + GetRomanNumeral(a - 400);
                }
                else if (a >= 100)
                {
                    b = "C" + GetRomanNumeral(a - 100);
                }
                else if (a >= 90)
                {
                    b = "XC" + GetRomanNumeral(a - 90);
                }
                else if (a >= 50)
                {
                    b = "L" + GetRomanNumeral(a - 50);
                }
                else if (a >= 40)
                {
                    b = "XL" + GetRomanNumeral(a - 40);
                }
                else if (a >= 10)
                {
                    b = "X" + GetRomanNumeral(a - 10);
                }
                else if (a >= 9)
                {
                    b = "IX" + GetRomanNumeral(a - 9);
                }
                else if (a >= 5)
                {
                    b = "V" + GetRomanNumeral(a - 5);
                }
                else if (a >= 4)
                {
                    b = "IV" + GetRomanNumeral(a - 4);
                }
                else if (a >= 1)
                {
                    b = "I" + GetRomanNumeral(a - 1);
                }
                else
                {
                    // A remainder of zero adds nothing, which ends the recursion.
                    b = string.Empty;
                }

                return b;
            }
        }
    }
}
