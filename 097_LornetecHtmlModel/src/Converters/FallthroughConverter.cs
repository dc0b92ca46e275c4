/*
 * Drops the element itself but converts each child straight into the parent, so the children's
 * output lands where the wrapper would have been.
 */
using HtmlAgilityPack;
using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Model.Converters;

internal class FallthroughConverter : INodeConverter
{
    private readonly INodeConverter _nodeConverter;

    public FallthroughConverter(INodeConverter nodeConverter)
    {
        _nodeConverter = nodeConverter;
    }

    public void Convert(HtmlNode node, HtmlContainer targetParent)
    {
        foreach (var child in node.ChildNodes)
            _nodeConverter.Convert(child, targetParent);
    }
}
