/*
 * Builds the per-side lists of header and footer areas from document classifications. Each
 * rectangle becomes a RegionInformation that carries its outline path, its rectangle and a label.
 * Build handles each side independently, so either classification may be null, and that side then
 * ends up empty.
 */
using System;
using System.Runtime.Serialization;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFiumTextExtraction.Classification;
using Lornetec.Utilities.NetStandard.Extensions;
using System.Collections.Generic;
using System.Linq;

#nullable enable

namespace Lornetec.PDF.Compare.Changes
{
    /// <summary>
    /// Represents a group of ignored regions: detections of headers/footers
    /// of the left and right documents.
    /// </summary>
    [DataContract]
    [Serializable]
    public class IgnoredRegions
    {
        [DataMember(Name = "left")] 
        public IReadOnlyList<RegionInformation> Left { get; private set; }

        [DataMember(Name = "right")] 
        public IReadOnlyList<RegionInformation> Right { get; private set; }

        public IgnoredRegions(RegionInformation[] left, RegionInformation[] right)
        {
            Left = left;
            Right = right;
        }

        /// <summary>
        /// Returns a new pair of empty lists on each access.
        /// </summary>
        public static IgnoredRegions Empty => new IgnoredRegions(Array.Empty<RegionInformation>(), Array.Empty<RegionInformation>());

        public static IgnoredRegions Build(DocumentClassification? leftClassifications, DocumentClassification? rightClassifications)
        {
            var leftHeaders = BuildRegionInfos(leftClassifications?.HeaderRegions, label: "Header");
            var leftFooters = BuildRegionInfos(leftClassifications?.FooterRegions, label: "Footer");

            var rightHeaders = BuildRegionInfos(rightClassifications?.HeaderRegions, label: "Header");
            var rightFooters = BuildRegionInfos(rightClassifications?.FooterRegions, label: "Footer");

            // Within each side's list, headers come before footers.
            return new IgnoredRegions(
                left: leftHeaders.Concat(leftFooters).ToArray(),
                right: rightHeaders.Concat(rightFooters).ToArray());
        }

        /// <summary>
        /// A null sequence yields an empty result. Null rectangles are dropped after pairing, so
        /// each kept rectangle keeps the Item2 value it was paired with, and that value becomes its
        /// page index.
        /// </summary>
        private static IEnumerable<RegionInformation> BuildRegionInfos(IEnumerable<Rectangle>? rectangles, string label) =>
            rectangles?.SelectWithIndex().Where(item => item.Item1 != null).Select(item => BuildRegionInfo(item.Item2, item.Item1, label))
            ?? Array.Empty<RegionInformation>();

        private static RegionInformation BuildRegionInfo(int pageIndex, Rectangle rectangle, string label)
        {
            // Each region holds exactly one path, which is the rectangle's outline as points, and
            // exactly one rectangle.
            return new RegionInformation(pageIndex, null, new[] { PathInformation.FromPoints(RectangleToOutlineConverter.RectangleToPath(rectangle)) }, new[] { RectangleInformation.From(rectangle) }, label);
        }
    }
}
