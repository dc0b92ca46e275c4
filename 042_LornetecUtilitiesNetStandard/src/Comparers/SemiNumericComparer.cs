/*
 * Orders strings so that those parsing as a whole int come first in numeric order, followed by all
 * other strings in case-insensitive ordinal order, with null before everything.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Lornetec.Utilities.NetStandard.Comparers
{
    /// <summary>
    /// https://stackoverflow.com/questions/2728981/natural-sorting-algorithm
    /// </summary>
    public class SemiNumericComparer : IComparer<string>
    {
        /// <summary>
        /// True only when the whole string parses as an int, so "007" counts but "3.5" and
        /// "99999999999" sort as text.
        /// </summary>
        public static bool IsNumeric(string value)
        {
            return int.TryParse(value, out _);
        } // IsNumeric

        #region IComparer<string> Members

        /// <summary>
        /// A null sorts before any non-null string, and two nulls compare equal.
        /// </summary>
        public int Compare(string s1, string s2)
        {
            if (s1 == null || s2 == null)
            {
                return s1 == null ? (s2 == null ? 0 : -1) : 1;
            } // if

            bool isXNumeric = IsNumeric(s1);
            bool isYNumeric = IsNumeric(s2);
            if (isXNumeric && isYNumeric)
            {
                int intX = Convert.ToInt32(s1, CultureInfo.InvariantCulture);
                int intY = Convert.ToInt32(s2, CultureInfo.InvariantCulture);

                // "10" against "9" gives 1, so "9" sorts first, unlike plain text order.
                return intX > intY ? 1 : intX < intY ? -1 : 0;
            } // if

            if (isXNumeric)
            {
                return -1;
            } // if

            if (isYNumeric)
            {
                return 1;
            } // if

            // Digits inside text are not split out: "file10" sorts before "file9" because '1' is
            // less than '9'.
            return string.Compare(s1, s2, StringComparison.OrdinalIgnoreCase);
        } // Compare

        #endregion IComparer<string> Members
    } // SemiNumericComparer
} // Lornetec.Utilities.NetStandard.Comparers
