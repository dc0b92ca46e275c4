/*
 * Turns a block container such as a div into model elements according to the BlockHandling mode.
 * ConvertToParagraph wraps all children in one factory-made container. The other modes inline the
 * children when the parent is already a paragraph. Otherwise they wrap purely inline content in a
 * zero-margin paragraph, or splice normalised block content straight into the parent.
 * ConvertOrPreserve may bracket that output with start and end markers sharing one Guid.
 */
using System;
using System.Linq;
using HtmlAgilityPack;
using Lornetec.Html.Model.Elements;
using Lornetec.Html.Model.Processing;

namespace Lornetec.Html.Model.Converters;

internal class BlockContainerConverter : INodeConverter
{
    private readonly INodeConverter _nodeConverter;
    private readonly BlockHandling _mode;
    private readonly Func<Attributes, HtmlContainer> _factory;

    public BlockContainerConverter(INodeConverter nodeConverter, BlockHandling mode, Func<Attributes, HtmlContainer> factory)
    {
        _nodeConverter = nodeConverter;
        _mode = mode;
        _factory = factory;
    }

    public void Convert(HtmlNode node, HtmlContainer targetParent)
    {
        // A node without children yields nothing, not even markers.
        if (!node.ChildNodes.Any())
            return;

        var attributes = AttributeConverter.GetAttributes(node);

        switch (_mode)
        {
            case BlockHandling.ConvertToParagraph:
                var p = _factory(attributes);
                foreach (var c in node.ChildNodes)
                    _nodeConverter.Convert(c, p);
                targetParent.Add(p);
                break;
            case BlockHandling.ConvertPreserveHierarchy:
            case BlockHandling.ConvertOrPreserve:
            default:
                // For a block inside a paragraph, the children join the paragraph directly, with
                // no wrapper or markers.
                if (targetParent is HtmlParagraph)
                {
                    ConvertChildren(node, targetParent);
                    break;
                }

                var isParagraphContent = IsEffectivelyParagraphContent(node);
                // Markers appear only in ConvertOrPreserve mode and are skipped for a div holding
                // only inline content; a section holding plain text still gets markers, a div
                // holding plain text does not.
                var startMarker = _mode == BlockHandling.ConvertOrPreserve
                                  && (!isParagraphContent || node.Name != "div");

                var attrs2 = AttributeConverter.GetAttributes(node);
                var instanceId = Guid.NewGuid();
                if (startMarker)
                    targetParent.Add(new HtmlBlockContainerStart(attrs2, instanceId, node.Name));

                if (isParagraphContent)
                {
                    var paragraph = new HtmlParagraph(attributes);
                    paragraph.Style.AddTopMargin("0");
                    paragraph.Style.AddBottomMargin("0");

                    foreach (var c in node.ChildNodes)
                        _nodeConverter.Convert(c, paragraph);

                    targetParent.Add(paragraph);
                }
                else
                {
                    // An empty copy of the parent serves as scratch space; after normalisation its
                    // elements, not the box itself, are added to the parent.
                    var box = targetParent.CloneWithoutChildren();
                    foreach (var c in node.ChildNodes)
                        _nodeConverter.Convert(c, box);

                    box.ConvertChildrenToBlockContent();

                    targetParent.Add(box.Elements());
                }
                if (startMarker)
                    targetParent.Add(new HtmlBlockContainerEnd(instanceId));
                break;
        }
    }

    private static bool IsEffectivelyParagraphContent(HtmlNode a)
        => a.ChildNodes.All(c => c.NodeType == HtmlNodeType.Text || c.IsRunContentElement());

    private void ConvertChildren(HtmlNode a, HtmlContainer b)
    {
        foreach (var c in a.ChildNodes)
            _nodeConverter.Convert(c, b);
    }
    
}
