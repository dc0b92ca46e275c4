#nullable enable
using System.Collections.Generic;
using System.Linq;
using Lornetec.CompareRunner;

namespace Lornetec.CompareTool.ComparisonDisplay
{
    /// <summary>
    /// Various frontend extensions.
    /// </summary>
    public static class NewPagePositionMapper
    {
        /// <summary>
        /// Both directions use this one table. Each string must stay unique, or the reverse lookup
        /// returns the first match only.
        /// </summary>
        private static readonly Dictionary<NewPagePosition, string> s_newPagePosition = new()
        {
            { NewPagePosition.Skipped, "none" },
            { NewPagePosition.Start, "start" },
            { NewPagePosition.End, "end" }
        };

        /// <summary>
        /// Converts a <seealso cref="NewPagePosition"/> to a string.
        /// Defaults to "none" if the position is not recognised.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <returns>The frontend string.</returns>
        public static string ToFrontendString(this NewPagePosition position)
        {
            // A value with no entry, such as an undefined integer cast to the enum, falls back
            // here.
            if (!s_newPagePosition.TryGetValue(position, out var result))
            {
                return "none";
            }

            return result;
        }

        /// <summary>
        /// Converts a string to a <seealso cref="NewPagePosition"/>.
        /// Defaults to <seealso cref="NewPagePosition.Skipped"/> if string is not recognised.
        /// </summary>
        /// <param name="position">The frontend string.</param>
        /// <returns>The <seealso cref="NewPagePosition"/>.</returns>
        public static NewPagePosition ToNewPagePosition(this string position)
        {
            // No match, including a null or differently cased string, yields a default pair, so
            // the result is the enum's zero value. Matching is exact and case-sensitive.
            return s_newPagePosition.FirstOrDefault(x => x.Value == position).Key;
        }

    }
}
