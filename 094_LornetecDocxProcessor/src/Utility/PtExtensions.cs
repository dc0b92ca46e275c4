using System;
using System.Collections.Generic;
using System.Text;
using Lornetec.Xml;

namespace Lornetec.Docx.Processor.Utility;

internal static class PtExtensions
{
    /// <summary>
    /// Concatenates the projection of every item, in order: ["3", "4"] with s => s + "," gives
    /// "3,4,".
    /// </summary>
    public static string StringConcatenate<T>(this IEnumerable<T> source, Func<T, string> projectionFunc)
    {
        var sb = new StringBuilder();
        foreach (var item in source)
        {
            sb.Append(projectionFunc(item));
        }

        return sb.ToString();
    }

    /// <summary>
    /// The element siblings before this element, nearest first.
    /// </summary>
    public static IEnumerable<XElement> SiblingsBeforeSelfReverseDocumentOrder(this XElement element)
    {
        for (var node = element.PreviousNode; node is not null; node = node.PreviousNode)
        {
            if (node is XElement sibling)
            {
                yield return sibling;
            }
        }
    }
}
