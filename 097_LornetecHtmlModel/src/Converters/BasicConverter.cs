/*
 * Creates a container for an element through the supplied factory, fills it by sending each child
 * node back through the shared node converter, and only then appends it to the parent.
 */
using System;
using HtmlAgilityPack;
using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Model.Converters;

internal class BasicConverter : INodeConverter
{
    private readonly INodeConverter _nodeConverter;
    private readonly Func<Attributes, HtmlContainer> _factory;
    private readonly bool _normaliseBlockContent;

    public BasicConverter(
        INodeConverter nodeConverter,
        Func<Attributes, HtmlContainer> factory,
        bool normaliseBlockContent = true)
    {
        _nodeConverter = nodeConverter;
        _factory = factory;
        _normaliseBlockContent = normaliseBlockContent;
    }

    public void Convert(HtmlNode node, HtmlContainer targetParent)
    {
        var attributes = AttributeConverter.GetAttributes(node);
        var container = _factory(attributes);

        foreach (var child in node.ChildNodes)
            _nodeConverter.Convert(child, container);

        // ConvertChildrenToBlockContent runs only when enabled and supported, and after all
        // children are in place, so it sees the complete child list.
        if (_normaliseBlockContent)
            if (container is IBlockContentContainer bcc)
                bcc.ConvertChildrenToBlockContent();

        targetParent.Add(container);
    }
}
