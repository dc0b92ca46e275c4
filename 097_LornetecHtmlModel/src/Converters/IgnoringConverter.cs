/*
 * Discards the node and its whole subtree; the parent gets nothing.
 */
using HtmlAgilityPack;

namespace Lornetec.Html.Model.Converters;

internal class IgnoringConverter : INodeConverter
{
    public void Convert(HtmlNode node, Elements.HtmlContainer targetParent)
    {
    }
}
