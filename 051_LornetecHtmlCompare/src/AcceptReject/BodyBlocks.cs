using System.Collections.Generic;
using System.Linq;
using System.Net;
using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Compare.AcceptReject
{
    /// <summary>
    /// Helpers over the body's elements listed in document order (body.Descendants()), where an
    /// element's subtree is the run of entries from its index to <see cref="SubtreeEnd"/>.
    /// </summary>
    internal static class BodyBlocks
    {
        /// <summary>
        /// Index of the last element in the subtree of the element at the index; the index itself
        /// for an element without children.
        /// </summary>
        public static int SubtreeEnd(List<HtmlElement> elements, int index) =>
            elements[index] is HtmlContainer container ? index + container.Descendants().Count() : index;

        /// <summary>
        /// The elements inside the element at the index, in document order, without the element.
        /// </summary>
        public static IEnumerable<HtmlElement> Inside(List<HtmlElement> elements, int index)
        {
            int end = SubtreeEnd(elements, index);
            for (int inner = index + 1; inner <= end; inner++)
            {
                yield return elements[inner];
            }
        }

        /// <summary>
        /// Indices of the direct children of the element at the index.
        /// </summary>
        public static IEnumerable<int> Children(List<HtmlElement> elements, int index)
        {
            int end = SubtreeEnd(elements, index);
            for (int child = index + 1; child <= end; child = SubtreeEnd(elements, child) + 1)
            {
                yield return child;
            }
        }

        /// <summary>
        /// The tag of a block element (paragraph, heading, table, list or block container such as a
        /// div); null for text and other run content.
        /// </summary>
        public static string TagOf(HtmlElement element) =>
            element is HtmlContainer and not IRunContent and not HtmlSpan ? element.TagName : null;

        /// <summary>
        /// The decoded text inside the element at the index, trimmed.
        /// </summary>
        public static string TextOf(List<HtmlElement> elements, int index) =>
            WebUtility.HtmlDecode(string.Concat(Inside(elements, index).OfType<HtmlTextElement>().Select(text => text.Value))).Trim();

        /// <summary>
        /// Whether the text shows nothing: empty, or only (non-breaking) spaces and line breaks.
        /// </summary>
        public static bool IsBlank(string value) =>
            string.IsNullOrWhiteSpace(WebUtility.HtmlDecode(value ?? string.Empty));

        /// <summary>
        /// Whether the element at the index shows nothing: no non-blank text and no image in it or
        /// at it.
        /// </summary>
        public static bool IsInvisible(List<HtmlElement> elements, int index) =>
            !Inside(elements, index).Prepend(elements[index]).Any(element =>
                element is HtmlImage || element is HtmlTextElement text && !IsBlank(text.Value));
    }
}
