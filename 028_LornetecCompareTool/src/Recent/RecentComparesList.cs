/*
 * Wraps the recent comparisons for JSON storage. FromString turns a stored string into a
 * newest-first list, and null gives an empty list. FromCompares keeps the order it is given.
 */
using System.Collections;
using Lornetec.Json;

namespace Lornetec.CompareTool.Recent
{
    public class RecentComparesList
    {
        public const int Limit = 10;

        public IReadOnlyList<RecentComparison> Comparisons { get; set; }

        private RecentComparesList()
        {
        }

        public static RecentComparesList FromString(string serializedAsString)
        {
            var resultAsList = serializedAsString == null
                ? new RecentComparesList() { Comparisons = Array.Empty<RecentComparison>() }
                : serializedAsString.FromJson<RecentComparesList>();
            // Whatever order the JSON held, the result is re-sorted by Timestamp, newest first.
            return new RecentComparesList()
                { Comparisons = resultAsList.Comparisons.OrderByDescending(f => f.Timestamp).ToArray() };
        }

        public static RecentComparesList FromCompares(IEnumerable<RecentComparison> comparisons)
        {
            return new RecentComparesList()
            {
                Comparisons = comparisons.ToArray()
            };
        }
    }
}
