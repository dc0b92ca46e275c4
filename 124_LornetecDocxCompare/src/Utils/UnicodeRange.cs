using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Docx.Compare.Utils
{
    /// <summary>
    /// Enumerable range.
    /// </summary>
    public class UnicodeRange : IEnumerable<char>
    {
        /// <summary>
        /// Represents the Unicode Basic Multilingual Plane (BMP).
        /// Characters in this plane use 1 UTF-16 code unit and can be encoded in UTF-8 with 1, 2 or 3 bytes.
        /// </summary>
        public static UnicodeRange BasicMultilingualPlane => new('က', '\uFFFF');

        private readonly IEnumerable<char> _enumerable;

        private UnicodeRange(char lower, char upper)
        {
            int lowerInt = lower;
            int upperInt = upper;
            // Count is upper minus lower plus one, so both ends are included. The sequence is lazy
            // and is rebuilt on each enumeration.
            _enumerable = Enumerable.Range(lowerInt, upperInt - lowerInt + 1).Select(i => (char)i);
        }

        /// <inheritdoc />
        public IEnumerator<char> GetEnumerator() => _enumerable.GetEnumerator();

        /// <inheritdoc />
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
