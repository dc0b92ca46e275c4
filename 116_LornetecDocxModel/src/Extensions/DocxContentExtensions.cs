/*
 * Extension helpers over the content tree: two iterators walk a container's direct children from
 * one child to another, a bulk removal works on any sequence of content, and a check looks for
 * unhandled content anywhere below a container. The range iterators are lazy, so their argument
 * checks and the walk run only when the result is enumerated. Their results can be passed straight
 * to Remove.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Content;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Model.Extensions
{
    public static class DocxContentExtensions
    {
        /// <summary>
        /// Returns a list of child content between <paramref name="start"/> and <paramref name="end"/>, exclusive.
        /// </summary>
        public static IEnumerable<IDocxContent> ChildrenBetweenExclusive(
            this DocxContentContainer element,
            IDocxContent? start,
            IDocxContent? end)
        {
            // Both bounds are optional: a null start means the first child, and a null end means
            // past the last child. Because this is an iterator method, the
            // InvalidOperationException is raised on the first MoveNext, not when the method is
            // called.
            if (start is not null && start.Parent != element)
            {
                throw new InvalidOperationException("child0 is not a child of element");
            }

            if (end is not null && end.Parent != element)
            {
                throw new InvalidOperationException("child1 is not a child of element");
            }

            // Equal bounds, including both null, give an empty range.
            if (start == end)
            {
                yield break;
            }

            // Walks forward from the sibling after start. If end sits before start, it is never
            // met and the walk runs to the last child. Example: with children A, B, C, D, start A
            // and end D, it yields B and C.
            using var enumerator = (start?.ElementsAfterSelf() ?? element.Elements()).GetEnumerator();
            while (enumerator.MoveNext())
            {
                var current = enumerator.Current;
                if (current == end)
                {
                    break;
                }

                yield return current;
            }
        }

        /// <summary>
        /// Returns a list of child content between <paramref name="start"/> and <paramref name="end"/>, inclusive.
        /// </summary>
        public static IEnumerable<IDocxContent> ChildrenBetweenInclusive(
            this DocxContentContainer element,
            IDocxContent? start,
            IDocxContent? end)
        {
            if (start is not null && start.Parent != element)
            {
                throw new InvalidOperationException("child0 is not a child of element");
            }

            if (end is not null && end.Parent != element)
            {
                throw new InvalidOperationException("child1 is not a child of element");
            }

            // Start is yielded before the equality check. So start == end (non-null) yields
            // exactly that one child, while both null yields nothing.
            if (start is not null)
            {
                yield return start;
            }

            if (start == end)
            {
                yield break;
            }

            IDocxContent? last = null;
            using var enumerator = (start?.ElementsAfterSelf() ?? element.Elements()).GetEnumerator();
            while (enumerator.MoveNext())
            {
                var current = enumerator.Current;
                last = current;
                yield return current;

                // End is yielded before this check, so it is part of the range: with A, B, C, D,
                // start A and end C give A, B, C. A null end never matches, so everything after
                // start is returned.
                if (last == end)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Removes the elements in the specified <paramref name="content"/> collection.
        /// </summary>
        public static void Remove(this IEnumerable<IDocxContent> content)
        {
            // Removal runs over the AsList result rather than the raw sequence. A lazy source such
            // as the range iterators above walks the sibling chain that each Remove call changes.
            foreach (var d in content.AsList())
            {
                d.Remove();
            }
        }

        public static bool ContainsUnhandledContent(this DocxContentContainer container)
        {
            // Searches all descendants, not only direct children, and stops at the first match of
            // any of the three unhandled content kinds.
            return container.Descendants().Any(d => d is UnhandledRunContent or UnhandledParagraphContent or UnhandledBlockContent);
        }
    }
}
