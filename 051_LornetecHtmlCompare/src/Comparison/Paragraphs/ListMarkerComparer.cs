using System.Collections.Generic;
using System.Linq;
using Lornetec.Html.Compare.Comparison.RunContent;
using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Html.Compare.Comparison.Paragraphs
{
    /// <summary>
    /// Takes care comparing <see cref="HtmlParagraph"/> items that are within <see cref="HtmlList"/> items.
    /// </summary>
    internal static class ListMarkerComparer
    {
        /// <summary>
        /// Tries to find the first matching marker for a given sequence of <see cref="DiffAtom"/> items
        /// from a given collection of available <see cref="HtmlParagraph"/>s
        /// </summary>
        public static HtmlParagraph ReadLeftItemFromDiffAtoms(IReadOnlyList<DiffAtom> diffAtoms, HashSet<HtmlParagraph> availableMarkers)
        {
            var result = diffAtoms
                .Select(d => d.Left.FindAncestorParagraph())
                .WhereNotNull()
                .FirstOrDefault(availableMarkers.Contains);

            if (result != null)
            {
                availableMarkers.Remove(result);
            }

            return result;
        }

        private static HtmlParagraph FindAncestorParagraph(this IAtom a)
        {
            // Atoms on the right side only have a null left side and add no candidate. First
            // throws if an element has no paragraph ancestor.
            return a == null
                ? null
                : a.Element.Ancestors<HtmlParagraph>().First();
        }
    }
}
