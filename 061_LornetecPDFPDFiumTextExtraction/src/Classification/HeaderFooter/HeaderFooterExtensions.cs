using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.PDFium;
using Lornetec.PDF.PDFiumTextExtraction.Fragments;

namespace Lornetec.PDF.PDFiumTextExtraction.Classification.HeaderFooter
{
    /// <summary>
    /// The header/footer helpers in the extension form the detectors call them by.
    /// </summary>
    internal static class HeaderFooterExtensions
    {
        /// <summary>Whether pages match their second neighbour more than their first (odd/even layouts).</summary>
        public static bool OddEvenPagesExist(this IList<PageState> states, ClassType type) => PageMatcher.HasOddEvenPages(states, type);

        /// <summary>Whether the pages follow an odd/even structure for the given class.</summary>
        public static bool HasDocumentStructure(this IList<PageState> states, ClassType type) => PageMatcher.HasOddEvenPages(states, type);

        /// <summary>The most common font size of the fragments.</summary>
        public static float HighestFrequencyFragmentVerticalGap(this IEnumerable<Fragment> fragments) => FontAnalyser.FindModeFontSize(fragments);

        /// <summary>Fragments in reading order grouped into lines.</summary>
        public static IEnumerable<Line> GroupIntoLines(this IReadOnlyList<Fragment> sortedFragments) => FragmentGrouper.GroupIntoLines(sortedFragments);

        /// <summary>Consecutive lines grouped into line groups.</summary>
        public static IReadOnlyList<LineGroup> GroupIntoLines(this IList<Line> lines, float pageWidth) => FragmentGrouper.GroupIntoLineGroups(lines, pageWidth).ToList();

        /// <summary>The font most of the fragment's characters use.</summary>
        public static FontSettings FontSettings(this Fragment fragment) => fragment.GetCommonFontSettings();

        /// <summary>Where the fragment sits across the page width.</summary>
        public static PageAlignment Alignment(this Fragment fragment, float pageWidth) => FragmentGeometry.GuessPageAlignment(fragment, pageWidth);
    }

    /// <summary>Horizontal placement of a fragment on the page.</summary>
    internal static class FragmentPosition
    {
        /// <summary>The fragment's alignment measured against the whole page width.</summary>
        public static PageAlignment WholePageWidth(Fragment fragment, float pageWidth) => FragmentGeometry.GuessPageAlignment(fragment, pageWidth);
    }
}
