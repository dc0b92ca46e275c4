/*
 * Supplies sequential ids for one conversion session and turns legacy region geometry into Region
 * objects. LegacyConverterSession keeps a separate counter per prefix, and RegionConverter
 * replaces missing rectangles and outlines with empty lists.
 */
using System;
using System.Collections.Generic;
using RegionGeometry;
using Lornetec.ComparisonData.Converters.Ideal;
using Legacy = Lornetec.ComparisonData.Converters.Legacy;

namespace Lornetec.ComparisonData.Converters.Legacy
{
    public sealed class LegacyConverterSession
    {
        private readonly Dictionary<string, int> m_seed = new Dictionary<string, int>();

        /// <summary>
        /// Returns the prefix followed by its current count, then increments it: "tok" gives tok0,
        /// then tok1, while a separate "op" counter starts at op0.
        /// </summary>
        public string Uuid(string type)
        {
            var s = m_seed.TryGetValue(type, out var v) ? v : 0;
            m_seed[type] = s + 1;
            return type + s.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}

namespace RegionGeometry
{
    internal static class RegionConverter
    {
        public static string GetFirstPart(string value)
        {
            return value.Split('-')[0];
        }

        /// <summary>
        /// For "3-7" this returns "7"; without a dash it returns the whole input, so "5" yields "5"
        /// from both part helpers.
        /// </summary>
        public static string GetSecondPart(string value)
        {
            var parts = value.Split('-');
            return (parts.Length > 1) ? parts[1] : value;
        }

        /// <summary>
        /// Each outline's point list is copied into a new list, but the point arrays themselves are
        /// shared.
        /// </summary>
        public static Region CreateRegion(int pageIndex, List<Rectangle> rectangles, List<Legacy.LegacyOutline> regionOutlines, int? paragraphIndex)
        {
            var paths = new List<List<double[]>>();
            foreach (var outline in regionOutlines ?? new List<Legacy.LegacyOutline>())
            {
                paths.Add(new List<double[]>(outline.Points));
            }
            return new Region { Rectangles = rectangles ?? new List<Rectangle>(), PageIndex = pageIndex, Paths = paths, ParagraphIndex = paragraphIndex };
        }

        public static Region ToRegion(Legacy.LegacyRegion region)
        {
            return CreateRegion(region.PageIndex, region.Rectangles, region.RegionOutlines, region.ParagraphIndex);
        }

        /// <summary>
        /// Ignored regions always get a null paragraph index.
        /// </summary>
        public static Region ToIgnoredRegion(Legacy.LegacyIgnoredRegion region)
        {
            return CreateRegion(region.PageIndex, region.Rectangles, region.RegionOutlines, null);
        }
    }
}
