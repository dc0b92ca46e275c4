using System.Collections.Generic;
using System.Linq;
using Lornetec.Xml;

namespace Lornetec.Sweeper.Engine.Cleaners.Docx;

internal static class XElementForestExtensions
{
    /// <summary>
    /// The largest whole elements lying after <paramref name="start"/> and before
    /// <paramref name="end"/> in document order, neither of them included nor any ancestor of
    /// <paramref name="end"/>: for a field begin in one run and its separator two runs later, the
    /// begin's following siblings, the whole run between, and the separator's preceding siblings.
    /// </summary>
    public static IEnumerable<XElement> ForestBetweenExclusive(this XElement start, XElement end)
    {
        var endAncestors = new HashSet<XElement>(end.AncestorsAndSelf());
        for (var current = start; current is not null; current = current.Parent)
        {
            foreach (var sibling in current.ElementsAfterSelf())
            {
                if (sibling == end)
                {
                    yield break;
                }

                if (endAncestors.Contains(sibling))
                {
                    foreach (var inner in Before(sibling, end, endAncestors))
                    {
                        yield return inner;
                    }

                    yield break;
                }

                yield return sibling;
            }
        }
    }

    // The children of an ancestor of end that come before end, descending along end's ancestors.
    private static IEnumerable<XElement> Before(XElement ancestor, XElement end, HashSet<XElement> endAncestors)
    {
        foreach (var child in ancestor.Elements())
        {
            if (child == end)
            {
                yield break;
            }

            if (endAncestors.Contains(child))
            {
                foreach (var inner in Before(child, end, endAncestors))
                {
                    yield return inner;
                }

                yield break;
            }

            yield return child;
        }
    }
}
