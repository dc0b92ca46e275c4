using System;

namespace Lornetec.Docx.Format.Numbering.Ordinals
{
    public class UpperRoman : Ordinal
    {
        public UpperRoman()
            : base(OrdinalFormat.UpperRoman)
        {
        }

        public override string At(int index)
        {
            return ToRoman(index);
        }

		/// <summary>
		/// Builds the numeral greedily from the largest value down, recursing on the remainder. For
		/// example, 1994 gives M + CM + XC + IV = "MCMXCIV". Zero gives an empty string, and values
		/// outside 0..3999 throw.
		/// </summary>
		private static string ToRoman(int number)
		{
			if ((number < 0)) throw new ArgumentOutOfRangeException("number", number, "roman numeral too small");
			if ((number > 3999)) throw new ArgumentOutOfRangeException("number", number, "roman numeral too large");

			string retVal;
			// The subtractive pairs (CM, CD, XC, XL, IX, IV) sit between their neighbours so that
			// each branch takes the largest value that fits; reordering the branches breaks the
			// output.
			if (number >= 1000)                                 // If number is greater than 1000, retVal is M + (number - 1000) [recursive call], also denary = 1000
				retVal = "M" + ToRoman(number - 1000);
			else if (number >= 900)                             // If number is less than 1000 but greater than 900, retVal is CM + (number - 900) [recursive call], also denary = 900
				retVal = "CM" + ToRoman(number - 900);
			else if (number >= 500)                             // If number is less than 900 but greater than 500, retVal is D + (number - 500) [recursive call], also denary = 500
				retVal = "D" + ToRoman(number - 500);
			else if (number >= 400)                             // If number is less than 500 but greater than 400, retVal is CD + (number - 400) [recursive call], also denary = 400
				retVal = "CD" + ToRoman(number - 400);
			else if (number >= 100)                             // If number is less than 400 bt greater than 100, retVal is C + (number - 100) [recursive call], also denary = 100
				retVal = "C" + ToRoman(number - 100);
			else if (number >= 90)                              // If number is less than 100 but greater than 90, retVal is XC + (number - 90) [recursive call], also denary = 90
				retVal = "XC" + ToRoman(number - 90);
			else if (number >= 50)                              // If number is less than 90 but greater than 50, retVal is L + (number - 50) [recursive call], also denary = 50
				retVal = "L" + ToRoman(number - 50);
			else if (number >= 40)                              // If number is less than 50 but greater than 40, retVal is XL + (number - 40) [recursive call], also denary = 40
				retVal = "XL" + ToRoman(number - 40);
			else if (number >= 10)                              // If number is less than 40 but greater than 10, retVal is X + (number - 10) [recursive call], also denary = 10
				retVal = "X" + ToRoman(number - 10);
			else if (number >= 9)                               // If number is less than 10 but greater than 9, retVal is IX + (number - 9) [recursive call], also denary = 9
				retVal = "IX" + ToRoman(number - 9);
			else if (number >= 5)                               // If number is less than 9 but greater than 5, retVal is V + (number - 5) [recursive call], also denary = 5
				retVal = "V" + ToRoman(number - 5);
			else if (number >= 4)                               // If number is less than 5 but greater than 4, retVal is IV + (number - 4) [recursive call], also denary = 4
				retVal = "IV" + ToRoman(number - 4);
			else if (number >= 1)                               // If number is less than 4 but greater than 1, retVal is I + (number - 1) [recursive call], also denary = 1
				retVal = "I" + ToRoman(number - 1);
			else                                                // This is only other option is number = 0
				retVal = string.Empty;

			return retVal;
        }
    }
}
