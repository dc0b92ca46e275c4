/*
 * Rewrites the parsed node in place as a div carrying align="center" and hands it to the block
 * container converter, so the source node is changed.
 */
using HtmlAgilityPack;

namespace Lornetec.Html.Model.Converters;

internal class CenterConverter : INodeConverter
{
    private readonly BlockContainerConverter _divConverter;

    public CenterConverter(BlockContainerConverter divConverter)
    {
        _divConverter = divConverter;
    }

    public void Convert(HtmlNode node, Elements.HtmlContainer targetParent)
    {
        node.Name = "div";
        node.Attributes.Add("align", "center");
        _divConverter.Convert(node, targetParent);
    }
}
