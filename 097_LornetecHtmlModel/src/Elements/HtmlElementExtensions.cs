using System.Collections.Generic;

using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Html.Model.Elements;

public static class HtmlElementExtensions
{
    /// <summary>
    /// Removes the nodes from their containers.
    /// </summary>
    public static void Remove(this IEnumerable<IHtmlElement> elements)
    {
        // The sequence is materialised first so removing elements does not disturb a lazy
        // enumeration over the tree.
        foreach (var element in elements.AsList())
        {
            element.Remove();
        }
    }
}
