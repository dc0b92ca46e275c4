using System.Linq;

namespace Lornetec.CDiff.LocalCleanup
{
    internal static class StringClassExtensions
    {
        /// <summary>
        /// True when the text holds no letters, digits or symbols: every character is whitespace
        /// or punctuation. Empty text counts as true.
        /// </summary>
        public static bool IsWhitespaceOrPunctuation(this string text) =>
            text.All(c => char.IsWhiteSpace(c) || char.IsPunctuation(c));
    }
}
