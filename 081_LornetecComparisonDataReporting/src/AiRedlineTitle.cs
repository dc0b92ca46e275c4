using System;

namespace Lornetec.ComparisonData.Reporting
{
    /// <summary>Display titles for the document pair a report compares.</summary>
    public static class AiRedlineTitle
    {
        /// <summary>The most characters one title is allowed, including its ellipsis.</summary>
        public const int DefaultMaxLength = 500;

        private const string RevisedSeparator = " → ";
        private const string Ellipsis = "…";

        /// <summary>
        /// The title the two documents' file names give, as the original's name,
        /// an arrow, then the revised's name. Each name is allowed half of
        /// <paramref name="maxTitleLength"/> less the arrow; a longer name is
        /// cut short and ended with an ellipsis, and reads <c>…</c> alone where
        /// its share has no room beyond the ellipsis. With only one name, that
        /// name alone is the title, cut to the whole maximum; with neither name
        /// there is no title. Lengths are in UTF-16 code units.
        /// </summary>
        /// <param name="maxTitleLength">The most characters one title is allowed, including its ellipsis.</param>
        public static string Determine(string originalName, string revisedName, int maxTitleLength = DefaultMaxLength)
        {
            if (string.IsNullOrEmpty(originalName) && string.IsNullOrEmpty(revisedName))
            {
                return null;
            }

            if (string.IsNullOrEmpty(originalName) || string.IsNullOrEmpty(revisedName))
            {
                // Only the non-empty name is used, and it may take the whole maximum.
                return Truncated(string.IsNullOrEmpty(originalName) ? revisedName : originalName, maxTitleLength);
            }

            // With the default 500 and a three-character arrow, each name gets (500 - 3) / 2 = 248
            // characters, so the title is at most 499; integer division drops the odd one.
            var availableLength = (maxTitleLength - RevisedSeparator.Length) / 2;

            return Truncated(originalName, availableLength) + RevisedSeparator + Truncated(revisedName, availableLength);
        }

        private static string Truncated(string name, int maxLength)
        {
            // A maximum below the arrow's length makes the share negative, so Determine throws
            // here rather than returning an over-long title.
            if (maxLength < 0)
            {
                throw new System.ArgumentException("Maximum length should be positive number", nameof(maxLength));
            }

            if (name.Length <= maxLength)
            {
                return name;
            }

            // A share of 0 or 1 still returns the one-character ellipsis, so the result can exceed
            // a share of 0.
            if (Ellipsis.Length >= maxLength)
            {
                return Ellipsis;
            }

            // A share of 10 keeps 9 characters plus the ellipsis; the cut can split a surrogate
            // pair.
            return name.Substring(0, maxLength - Ellipsis.Length) + Ellipsis;
        }
    }
}
