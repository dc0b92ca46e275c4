/*
 * Maps a heading node to a paragraph whose TagNameOverride keeps the original tag name, for
 * example h2, converting the children into it before appending it to the parent.
 */
using HtmlAgilityPack;
using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Html.Model.Converters;

internal class HeadingConverter : INodeConverter
{
    private readonly INodeConverter _nodeConverter;

    public HeadingConverter(INodeConverter nodeConverter)
    {
        _nodeConverter = nodeConverter;
    }

    public void Convert(HtmlNode node, HtmlContainer targetParent)
    {
        // Only names beginning with h, in either case, are expected here.
        Assert.That(node.Name.StartsWithIgnoringCase("h"));

        var p = new HtmlParagraph(AttributeConverter.GetAttributes(node))
        {
            TagNameOverride = node.Name
        };

        foreach (var child in node.ChildNodes)
            _nodeConverter.Convert(child, p);

        targetParent.Add(p);
    }
}
