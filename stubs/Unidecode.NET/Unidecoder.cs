// Stand-in for Unidecode.NET's Unidecoder (package not served): only the member 061 calls.
using AnyAscii;

namespace Unidecode.NET
{
    public static class Unidecoder
    {
        /// <summary>The text transliterated to plain ASCII (null gives an empty string).</summary>
        public static string Unidecode(string input)
        {
            return string.IsNullOrEmpty(input) ? string.Empty : input.Transliterate();
        }
    }
}
